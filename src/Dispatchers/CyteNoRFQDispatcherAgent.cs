/*
 * Turns an outbox item into a confirmacionAdjudicacion call on the TAO SOAP service. It reads the
 * request identifier from the item's XML, loads the endpoint and credentials stored under
 * TAOWebService, and logs in for a session key. It then wraps the confirmation XML in a
 * taoServiceRequest envelope and sends that envelope together with the key. The WCF client is
 * disposed whether the call succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Helpers;
using NextWay.Communication.Dispatcher.Client.ContentDataModels;
using NextWay.Entities.Marketplace.ExternalIntegration;
using NextWay.ExternalIntegration.CyteNoIntegration;
using NextWay.ExternalIntegration.CyteNoIntegration.Models;

namespace Fenlalio.Communication.Library.RalroRel.Dispatchers
{
    /// <summary>
    /// Sends CyteNo RFQ outbox items: confirms the award of the item's request to the recipient
    /// companies through the TAO web service.
    /// </summary>
    public class CyteNoRFQDispatcherAgent
    {
        /// <summary>
        /// Both the confirmation XML and the envelope put every element in this namespace, and
        /// DeserializeEntityFromXML takes the namespace back from the root element.
        /// </summary>
        private const string DataNamespace = "http://dto.external.service.example";

        /// <summary>
        /// Logs in to the TAO web service with the stored settings and sends it the operation
        /// confirmacionAdjudicacion for the item's request, one Adjudicatario for each recipient
        /// company code. Throws an InvalidOperationException carrying the service's text when the
        /// login or the operation fails. The last flag takes no part in the send.
        /// </summary>
        public void SendItem(OutboxItem item, List<CommunicationAddress> targetRecipients, bool option)
        {
            // The namespace comes from the root, so content written with no namespace, as the
            // example does, reads back.
            var content = XmlHelper.DeserializeEntityFromXML<CytenoRFQDispatcherContentData>(item.ContentData);
            // The repository returns null when no entry has this Name and Type, and the next line
            // then throws before any connection is made.
            var settings = ExternalIntegrationSettings.Repository.ExternalIntegrationSettingsGetByType(new ExternalIntegrationSettingsGetByTypeQueryParameters()
            {
                Name = "TAOWebService",
                IntegrationType = IntegrationTypeEnum.TAOWebService
            });

            // This BasicHttpBinding constructor loads its settings from the application
            // configuration under that binding name.
            var client = new TAOWebServiceClient(new BasicHttpBinding("TAOWebServiceSoapBinding"), new EndpointAddress(settings.EndpointURL));
            try
            {
                // The password is stored as UTF-8 bytes and is turned back into text here, while a
                // null stays null.
                var key = client.login(settings.UserName, settings.Password == null ? null : Encoding.UTF8.GetString(settings.Password));
                // A failed login comes back as text, not as a fault, and an empty key also counts
                // as a failure.
                if (String.IsNullOrEmpty(key) || key.StartsWith("ERROR:"))
                {
                    throw new InvalidOperationException("TAO web service login failed: " + key);
                }

                // FechaActuacion uses the local date as day, month and four-digit year, joined by
                // slashes whatever the machine's culture. Only company-code addresses become
                // Adjudicatarios, and an address without a Default field makes First throw. No
                // matching address still sends an empty list.
                var confirmation = new tConfirmaAdjudicaRequest()
                {
                    CodigoExpediente = content.RequestUniqueIdentifier,
                    FechaActuacion = DateTime.Now.ToString("dd/MM/yyyy", CommonCultureHelper.Invariant),
                    Adjudicatarios = targetRecipients
                        .Where(r => r.Type == CommunicationAddressTypeEnum.FenlalioICyteNoCompanyCode)
                        .Select(r => new tAdjudicatario()
                        {
                            Adjudicatario = new tPersonaExp() { VATACRONYM = r.Fields.First(f => f.Name == AddressFieldNameEnum.Default).Value }
                        })
                        .ToList()
                };
                // Over a StringWriter, a declaration would name UTF-16 whatever Encoding says, so
                // none is written. NewLineHandling.None leaves newlines inside text untouched.
                var writerSettings = new XmlWriterSettings()
                {
                    Encoding = Encoding.UTF8,
                    OmitXmlDeclaration = true,
                    Indent = true,
                    NewLineHandling = NewLineHandling.None
                };
                // XmlSerializer writes data as element text, so the inner XML is escaped inside
                // the envelope.
                var request = new taoServiceRequest()
                {
                    application = "BUROWEB",
                    businessName = "PublicExternalServices",
                    operationName = "confirmacionAdjudicacion",
                    type = "JAXB",
                    data = XmlHelper.SerializeEntityToXML(new ExternalServices()
                    {
                        ConfirmacionAdjudicacion = new ExternalServicesConfirmacionAdjudicacion() { ConfirmacionAdjudicacionRequest = confirmation }
                    }, DataNamespace, writerSettings)
                };

                var response = XmlHelper.DeserializeEntityFromXML<taoServiceResponse>(client.doOperationTAO(XmlHelper.SerializeEntityToXML(request, DataNamespace, writerSettings), key));
                // Any resultCode other than exactly "OK", null included, counts as a refusal.
                if (response.resultCode != "OK")
                {
                    throw new InvalidOperationException("TAO web service refused confirmacionAdjudicacion: " + response.resultCode);
                }
            }
            finally
            {
                ((IDisposable)client).Dispose();
            }
        }
    }
}
