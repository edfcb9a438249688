/*
 * Tests that call a SOAP client for the TAO web service and a dispatcher agent that sends outbox
 * items to recipients addressed by company code, plus helpers that write the integration settings
 * the agent reads. The service endpoint comes from an app setting, and the client binding comes
 * from a named binding configuration. Settings are read and saved through the static
 * ExternalIntegrationSettings.Repository, which all tests share. SendItem_Failures replaces that
 * repository with a Moq mock, and the teardown clears it after every test. Login answers with a
 * key string or a message starting "ERROR:", and doOperationTAO needs that key.
 */
using Moq;
using NextWay.Communication.Dispatcher.Client.ContentDataModels;
using NextWay.Entities.Marketplace.ExternalIntegration;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.Communication.Library.RalroRel.Dispatchers;
using System.ServiceModel;
using Fenlalio.CommonLibrary.Common;
using System.Text;
using System.Xml;
using System.Configuration;

namespace Fenlalio.Communication.Library.RalroRel.Tests.Dispatchers
{
    [TestFixture]
    public class CyteNoRFQDispatcherAgentTests
    {
        /// <summary>
        /// The TAO web service's URL, from the app setting of the same name.
        /// </summary>
        private static readonly string TAOWebServiceEndpointURL = ConfigurationManager.AppSettings["TAOWebServiceEndpointURL"];

        #region Private Functions

        [SetUp]
        public void TestSetUp()
        {
        }

        [TearDown]
        public void TestTearDown()
        {
            // The repository is static, so a mock installed by one test would still answer the
            // next test's lookups unless it is cleared here.
            ExternalIntegrationSettings.Repository = null;
        }

        [TestFixtureSetUp]
        public void FixtureSetUp()
        {
        }

        [TestFixtureTearDown]
        public void FixtureTearDown()
        {
        }

        #endregion Private Functions

        #region Private Methods

        /// <summary>
        /// Returns the XML text that goes into OutboxItem.ContentData, which is where the
        /// dispatcher agent reads the company code and request identifier.
        /// </summary>
        private string CreateCytenoRFQDispatcherContentData(string companyCode, string requestUniqueIdentifier)
        {
            return XmlHelper.SerializeEntityToXML(new CytenoRFQDispatcherContentData()
            {
                CompanyCode = companyCode,
                RequestUniqueIdentifier = requestUniqueIdentifier
            });
        }

        /// <summary>
        /// Builds a list with a single recipient. Its address type is the company-code type, and
        /// its Default field holds the code, as in the list built by hand in PreProdExecutionTest.
        /// </summary>
        private List<CommunicationAddress> CreateTargetRecipientsMock(string companyCode)
        {
            var item = new CommunicationAddress()
            {
                Type = CommunicationAddressTypeEnum.FenlalioICyteNoCompanyCode,
                Fields = new EntityList<CommunicationAddressField>() {
                    new CommunicationAddressField() { Name = AddressFieldNameEnum.Default, Value = companyCode },
                }
            };

            return new List<CommunicationAddress>{
                item
            };
        } 

        #endregion Private Methods

        #region Tests
        [Test]
        public void TAOWebServiceService_Login_Failure()
        {
            String user = "TA";
            String pass = String.Empty;
            
            // The binding is read from the "TAOWebServiceSoapBinding" section of the application
            // configuration, so that section must exist or construction fails.
            var TAOWebServiceService = new NextWay.ExternalIntegration.CyteNoIntegration.TAOWebServiceClient(new BasicHttpBinding("TAOWebServiceSoapBinding"), new EndpointAddress(TAOWebServiceEndpointURL));
            // A rejected login does not throw. The service returns its error as the response text,
            // which the next assertions compare.
            String response = TAOWebServiceService.login(user, pass);
            ((IDisposable)TAOWebServiceService).Dispose();
            Assert.IsNotNull(response);
            // The whole message is compared exactly, so any change in the service's wording fails
            // this test.
            Assert.AreEqual("ERROR:commonservices.security.error.invalid_userName_passwordFrameworkException:es.tao.framework.common.exception.withcause.LoginWithCauseException: commonservices.security.error.invalid_userName_password", response);
        }

        [Test]
        public void TAOWebServiceService_Login_Sucess()
        {
            String user = "TAO";
            String pass = String.Empty;

            var TAOWebServiceService = new NextWay.ExternalIntegration.CyteNoIntegration.TAOWebServiceClient(new BasicHttpBinding("TAOWebServiceSoapBinding"), new EndpointAddress(TAOWebServiceEndpointURL));
            String response = TAOWebServiceService.login(user, pass);
            ((IDisposable)TAOWebServiceService).Dispose();
            Assert.IsNotNull(response);
            // Success is judged only by the missing "ERROR:" prefix. In ServiceCallExample the
            // same response is used as the session key for doOperationTAO.
            Assert.IsFalse(response.StartsWith("ERROR:"));
        }

        [Test]

        public void AddTAOUserSettings() 
        {
            var testUserCode = "CyteNoTest";

            var applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow,
            };

            // The save runs inside a business transaction for the test user, with the system user
            // as responsible user.
            using (BusinessTransaction bt = new BusinessTransaction(testUserCode, applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = "CyteNoTest" }, new ProcessInfo(), false))
            {
                string pwd = String.Empty;

                var settings = new ExternalIntegrationSettings()
                {
                    Type = IntegrationTypeEnum.TAOWebService,
                    Name = "TAOWebService",
                    EndpointURL = TAOWebServiceEndpointURL,
                    Password = Convert.FromBase64String(pwd),
                    UserName = "TAO",
                    CompanyCode = "CompanyXPTO"
                };

                // The write goes through the static repository, so a repository must be set for it
                // to reach the store.
                ExternalIntegrationSettings.Repository.Save(settings);

            }
        }

        private String getPassword(String password)
        {
            var pwdBytes = Encoding.UTF8.GetBytes(password);
            var pwdBase64 = Convert.ToBase64String(pwdBytes);

            return pwdBase64;
        }

        /// <summary>
        /// Calls the live service through the real dispatcher agent with the settings store as
        /// configured. The test has no assertion and passes unless SendItem throws.
        /// </summary>
        [Test]
        [TestCase("PT1.REQ.4038823", "702418401")]
        public void PreProdExecutionTest(string requestUniqueIdentifier, string companyCode)
        {
            var testUserCode = "CyteNoTest";

            var applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow,
            };

            using (BusinessTransaction bt = new BusinessTransaction(testUserCode, applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = "CyteNoTest" }, new ProcessInfo(), false))
            {

                CommunicationAddress address = new CommunicationAddress()
                {
                    Type = CommunicationAddressTypeEnum.FenlalioICyteNoCompanyCode,
                    Fields = new EntityList<CommunicationAddressField>() {
                                  new CommunicationAddressField() { Name = AddressFieldNameEnum.Default, Value = companyCode },
                            }
                };

                List<CommunicationAddress> recipients = new List<CommunicationAddress>();
                recipients.Add(address);

                CytenoRFQDispatcherContentData model = new CytenoRFQDispatcherContentData();
                model.RequestUniqueIdentifier = requestUniqueIdentifier;
                model.CompanyCode = companyCode;

                // The agent gets the request identifier and company code only from this serialized
                // content. The recipients list is passed to SendItem separately.
                OutboxItem item = new OutboxItem()
                {
                    ContentData = XmlHelper.SerializeEntityToXML(model)
                };

                var dispatcherAgent = new CyteNoRFQDispatcherAgent();
                dispatcherAgent.SendItem(item, recipients, true);
            }

        }

        [Test]
        public void CreateInformValoracion() 
        {
            var stringVar = ((decimal?)null).GetValueOrDefault().ToString(CommonCultureHelper.Invariant);

            var qpBytes = System.Text.Encoding.UTF8.GetBytes(stringVar);
            var qpBase64 = System.Convert.ToBase64String(qpBytes);

            var bytes = System.Convert.FromBase64String(qpBase64);
        }

        [Test]
        public void CreateExternalSettings()
        {
            var testUserCode = "CyteNoTest";

            var applicationInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow,
            };

            using (BusinessTransaction bt = new BusinessTransaction(testUserCode, applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = "CyteNoTest" }, new ProcessInfo(), false))
            {
                // Unlike AddTAOUserSettings, this test marks the entry active and writes it
                // through the instance's Persist method.
                var settings = new ExternalIntegrationSettings();
                
                settings.CompanyCode = "Company";
                settings.Name = "TAOWebService";
                settings.Type = IntegrationTypeEnum.TAOWebService;
                settings.ActivationState = Fenlalio.CommonLibrary.Entities.Common.BaseStateEnum.Active;
                settings.EndpointURL = TAOWebServiceEndpointURL;
                settings.UserName = "CONECTA_USER";
                settings.Password = EncodePassword("CONECTA_PWD");

                settings.Persist();
            }
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the text. The Base64 encode and decode in between give back
        /// those same bytes, so "wrong" becomes the five bytes of its characters.
        /// </summary>
        public byte[] EncodePassword(string password)
        {
            byte[] encodedPassword = Encoding.UTF8.GetBytes(password);
            string pwdString = Convert.ToBase64String(encodedPassword);
            byte[] test = Convert.FromBase64String(pwdString);
            return test;
        }

        /// <summary>
        /// Reverses EncodePassword by turning the stored bytes back into UTF-8 text. The Base64
        /// round trip leaves the bytes unchanged.
        /// </summary>
        public string DecodePassword(byte[] encodedPassword)
        {
            string toReturn = null;

            // With no stored bytes the result is null, and that null is what gets passed to login.
            if(encodedPassword != null)
            {
                string encodedPasswordBase64 = Convert.ToBase64String(encodedPassword);

                byte[] decodedPassword = Convert.FromBase64String(encodedPasswordBase64);

                toReturn = Encoding.UTF8.GetString(decodedPassword);
            }
            
            return toReturn;
        }

        /// <summary>
        /// Walks one complete call by hand: settings lookup, login, a nested XML request, and a
        /// check of the result code.
        /// </summary>
        [Test]
        [TestCase("PT1.REQ.4038823", "702418401")]
        public void ServiceCallExample(string requestUniqueIdentifier, string companyCode)
        {
            // The lookup returns null when no entry matches, and the next line dereferences the
            // result, so a missing entry ends the test with an exception.
            ExternalIntegrationSettings companySettings = RetrieveTAOWebServiceServiceCredencials(companyCode);

            var TAOWebServiceService = new NextWay.ExternalIntegration.CyteNoIntegration.TAOWebServiceClient(new BasicHttpBinding("TAOWebServiceSoapBinding"), new EndpointAddress(companySettings.EndpointURL));
            
            try
            {
                String user = companySettings.UserName;
                String pass = DecodePassword(companySettings.Password);
                String key = TAOWebServiceService.login(user, pass);

                // A null or empty key, or one starting with "ERROR:", fails the test with the key
                // text as the message.
                if (!String.IsNullOrEmpty(key) && !key.StartsWith("ERROR:"))
                {
                    String request;
                    String response;

                    XmlWriterSettings settings;

                    // JAXB contents
                    NextWay.ExternalIntegration.CyteNoIntegration.Models.taoServiceRequest doOperationRequest = null;
                    NextWay.ExternalIntegration.CyteNoIntegration.Models.taoServiceResponse doOperationResponse = null;
                    NextWay.ExternalIntegration.CyteNoIntegration.Models.ExternalServices dataContents = new NextWay.ExternalIntegration.CyteNoIntegration.Models.ExternalServices();
                    dataContents.ConfirmacionAdjudicacion = new NextWay.ExternalIntegration.CyteNoIntegration.Models.ExternalServicesConfirmacionAdjudicacion();
                    dataContents.ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest = new NextWay.ExternalIntegration.CyteNoIntegration.Models.tConfirmaAdjudicaRequest();
                    dataContents.ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest.Adjudicatarios = new List<NextWay.ExternalIntegration.CyteNoIntegration.Models.tAdjudicatario>();
                    dataContents.ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest.Adjudicatarios.Add(new NextWay.ExternalIntegration.CyteNoIntegration.Models.tAdjudicatario()
                    {
                        Adjudicatario = new NextWay.ExternalIntegration.CyteNoIntegration.Models.tPersonaExp(){
                            VATACRONYM = "1111111111"
                        }
                    });
                    dataContents.ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest.CodigoExpediente = "111111111";
                    dataContents.ConfirmacionAdjudicacion.ConfirmacionAdjudicacionRequest.FechaActuacion = "12/01/2012";
                    // The inner payload and the outer request are serialized with these same
                    // writer settings and the same namespace.
                    settings = new XmlWriterSettings();
                    settings.Encoding = System.Text.Encoding.UTF8;
                    settings.OmitXmlDeclaration = true;
                    settings.Indent = true;
                    settings.NewLineHandling = NewLineHandling.None;
                    doOperationRequest = new NextWay.ExternalIntegration.CyteNoIntegration.Models.taoServiceRequest();
                    doOperationRequest.application = "BUROWEB";
                    doOperationRequest.businessName = "PublicExternalServices";
                    doOperationRequest.operationName = "confirmacionAdjudicacion";
                    doOperationRequest.type = "JAXB";
                    // The payload is serialized to an XML string first and carried as text in the
                    // request's data field. The outer request holding that string is then
                    // serialized itself.
                    doOperationRequest.data = XmlHelper.SerializeEntityToXML(dataContents, "http://dto.external.service.example", settings);
                    request = XmlHelper.SerializeEntityToXML(doOperationRequest, "http://dto.external.service.example", settings);
                    // The key from login authorizes this operation call.
                    response = TAOWebServiceService.doOperationTAO(request, key);
                    doOperationResponse = XmlHelper.DeserializeEntityFromXML<NextWay.ExternalIntegration.CyteNoIntegration.Models.taoServiceResponse>(response);
                    // When the response cannot be turned into a taoServiceResponse, nothing is
                    // asserted and the test passes.
                    if (doOperationResponse != null)
                    {
                        Assert.AreEqual("OK", doOperationResponse.resultCode);
                    }
                }
                else
                {
                    Assert.Fail(key);
                }
            }
            finally
            {
                ((IDisposable)TAOWebServiceService).Dispose();
            }
        }

        /// <summary>
        /// Looks up the entry by its fixed name and integration type only. The company code does
        /// not take part in the query.
        /// </summary>
        private ExternalIntegrationSettings RetrieveTAOWebServiceServiceCredencials(String companyCode){
            //retrieve TAOWebService credentials
            ExternalIntegrationSettings companySettings;

            var parameters = new ExternalIntegrationSettingsGetByTypeQueryParameters();
            parameters.Name = "TAOWebService";
            parameters.IntegrationType = IntegrationTypeEnum.TAOWebService;

            companySettings = ExternalIntegrationSettings.Repository.ExternalIntegrationSettingsGetByType(parameters);

            return companySettings;
        }

        [Test]
        public void SendItem_Failures()
        {
            // The same settings object is returned on every matching lookup, so changing its
            // Password later changes what the agent logs in with.
            var settings = new ExternalIntegrationSettings()
            {
                EndpointURL = TAOWebServiceEndpointURL,
                UserName = "TAO",
                Password = EncodePassword("wrong")
            };
            var repository = new Mock<IExternalIntegrationSettingsRepository>();
            // The mock answers only parameters with this name and type. Any other query gets Moq's
            // default, which is null.
            repository.Setup(r => r.ExternalIntegrationSettingsGetByType(It.Is<ExternalIntegrationSettingsGetByTypeQueryParameters>(p => p.Name == "TAOWebService" && p.IntegrationType == IntegrationTypeEnum.TAOWebService))).Returns(settings);
            // The agent reads its settings through this static property, so it sees the mock. The
            // teardown removes the mock afterwards.
            ExternalIntegrationSettings.Repository = repository.Object;
            var item = new OutboxItem() { ContentData = CreateCytenoRFQDispatcherContentData("702418401", "PT1.REQ.4038823") };
            var dispatcherAgent = new CyteNoRFQDispatcherAgent();

            // A wrong password fails the login, and the error says why.
            var error = Assert.Throws<InvalidOperationException>(() => dispatcherAgent.SendItem(item, CreateTargetRecipientsMock("702418401"), true));
            StringAssert.Contains("commonservices.security.error.invalid_userName_password", error.Message);

            // With the right password, an item with no recipient is refused by the service.
            settings.Password = EncodePassword(String.Empty);
            // With an empty recipient list the service refuses the operation, and its complaint
            // names the "Adjudicatario" field.
            error = Assert.Throws<InvalidOperationException>(() => dispatcherAgent.SendItem(item, new List<CommunicationAddress>(), true));
            StringAssert.Contains("Adjudicatario", error.Message);
        }

        /// <summary>
        /// Checks that saving an entry whose name and type already exist replaces it, leaves other
        /// names alone, and returns null for names never saved.
        /// </summary>
        [Test]
        public void ExternalIntegrationSettingsStore_SaveReplacesByNameAndType()
        {
            // Names new to the store, so that entries left by an earlier run don't answer.
            var nameA = "StoreTestA" + Guid.NewGuid().ToString("N");
            var nameB = "StoreTestB" + Guid.NewGuid().ToString("N");
            ExternalIntegrationSettings.Repository.Save(new ExternalIntegrationSettings() { Name = nameA, Type = IntegrationTypeEnum.TAOWebService, UserName = "A1" });
            ExternalIntegrationSettings.Repository.Save(new ExternalIntegrationSettings() { Name = nameB, Type = IntegrationTypeEnum.TAOWebService, UserName = "B1" });
            // Persist reaches the same store as Repository.Save. The expected "A2" shows the later
            // write replaced the earlier one for the same name and type.
            new ExternalIntegrationSettings() { Name = nameA, Type = IntegrationTypeEnum.TAOWebService, UserName = "A2" }.Persist();

            Func<string, ExternalIntegrationSettings> getByName = name => ExternalIntegrationSettings.Repository.ExternalIntegrationSettingsGetByType(
                new ExternalIntegrationSettingsGetByTypeQueryParameters() { Name = name, IntegrationType = IntegrationTypeEnum.TAOWebService });
            Assert.AreEqual("A2", getByName(nameA).UserName);
            Assert.AreEqual("B1", getByName(nameB).UserName);
            // An unknown name gives null rather than an exception, which is the case
            // ServiceCallExample relies on.
            Assert.IsNull(getByName("StoreTestNeverSaved"));
        }
        #endregion
    }
}
