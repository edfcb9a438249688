// A stand-in for CyteNo's TAO web service, which can't be had here: it serves the same SOAP
// contract over BasicHttpBinding, logs in the users given when it starts and confirms awards.
// Usage: mono TAOWebService.exe URL USER=PASSWORD...
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Fenlalio.CommonLibrary.Helpers;
using NextWay.ExternalIntegration.CyteNoIntegration;
using NextWay.ExternalIntegration.CyteNoIntegration.Models;

namespace TAOWebServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TAOWebServiceStandIn : TAOWebService
    {
        private const string LoginError = "ERROR:commonservices.security.error.invalid_userName_passwordFrameworkException:es.tao.framework.common.exception.withcause.LoginWithCauseException: commonservices.security.error.invalid_userName_password";

        private readonly Dictionary<string, string> passwords;

        private readonly HashSet<string> keys = new HashSet<string>();

        public TAOWebServiceStandIn(Dictionary<string, string> passwords)
        {
            this.passwords = passwords;
        }

        public string login(string userName, string password)
        {
            string expected;
            if (userName == null || !passwords.TryGetValue(userName, out expected) || expected != password)
            {
                return LoginError;
            }

            var key = Guid.NewGuid().ToString("N");
            keys.Add(key);
            return key;
        }

        public string doOperationTAO(string request, string key)
        {
            return XmlHelper.SerializeEntityToXML(new taoServiceResponse() { resultCode = Run(request, key) });
        }

        private string Run(string request, string key)
        {
            if (key == null || !keys.Contains(key))
            {
                return "ERROR:invalid key";
            }

            tConfirmaAdjudicaRequest confirmation;
            try
            {
                var envelope = XmlHelper.DeserializeEntityFromXML<taoServiceRequest>(request);
                if (envelope.operationName != "confirmacionAdjudicacion")
                {
                    return "ERROR:unknown operation " + envelope.operationName;
                }
                confirmation = XmlHelper.DeserializeEntityFromXML<ExternalServices>(envelope.data).ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest;
            }
            catch (Exception e)
            {
                return "ERROR:unreadable request: " + e.Message;
            }

            var vats = (confirmation.Adjudicatarios ?? new List<tAdjudicatario>())
                .Select(a => a.Adjudicatario?.VATACRONYM).Where(v => !String.IsNullOrEmpty(v)).ToList();
            if (String.IsNullOrEmpty(confirmation.CodigoExpediente) || vats.Count == 0)
            {
                return "ERROR:confirmacionAdjudicacion needs a CodigoExpediente and an Adjudicatario";
            }

            Console.WriteLine("confirmacionAdjudicacion: expediente {0} on {1} awarded to VAT {2}", confirmation.CodigoExpediente, confirmation.FechaActuacion, String.Join(", ", vats));
            return "OK";
        }

        public static void Main(string[] args)
        {
            var passwords = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            using (var host = new ServiceHost(new TAOWebServiceStandIn(passwords), new Uri(args[0])))
            {
                host.AddServiceEndpoint(typeof(TAOWebService), new BasicHttpBinding(), "");
                host.Open();
                Console.WriteLine("TAO web service stand-in listening at " + args[0]);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
