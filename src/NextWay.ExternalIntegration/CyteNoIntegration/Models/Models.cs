using System.Collections.Generic;

namespace NextWay.ExternalIntegration.CyteNoIntegration.Models
{
    /// <summary>
    /// The envelope of an operation call: the target application, business area and operation,
    /// with the operation's own XML as data.
    /// </summary>
    public class taoServiceRequest
    {
        public string application { get; set; }

        public string businessName { get; set; }

        public string operationName { get; set; }

        public string type { get; set; }

        public string data { get; set; }
    }

    public class taoServiceResponse
    {
        public string resultCode { get; set; }
    }

    public class ExternalServices
    {
        public ExternalServicesConfirmacionAdjudicacion ConfirmacionAdjudicacion { get; set; }
    }

    public class ExternalServicesConfirmacionAdjudicacion
    {
        public tConfirmaAdjudicaRequest ConfirmacionAdjudicacionRequest { get; set; }
    }

    /// <summary>
    /// Confirms the award of the request (expediente) to the listed companies.
    /// </summary>
    public class tConfirmaAdjudicaRequest
    {
        public List<tAdjudicatario> Adjudicatarios { get; set; }

        public string CodigoExpediente { get; set; }

        public string FechaActuacion { get; set; }
    }

    public class tAdjudicatario
    {
        public tPersonaExp Adjudicatario { get; set; }
    }

    public class tPersonaExp
    {
        public string VATACRONYM { get; set; }
    }
}
