using System.ServiceModel;
using System.ServiceModel.Channels;

namespace NextWay.ExternalIntegration.CyteNoIntegration
{
    /// <summary>
    /// The SOAP contract of CyteNo's TAO web service.
    /// </summary>
    [ServiceContract]
    public interface TAOWebService
    {
        /// <summary>
        /// Returns the session key, or a text starting with "ERROR:" when the login fails.
        /// </summary>
        [OperationContract]
        string login(string userName, string password);

        /// <summary>
        /// Runs the operation that the taoServiceRequest XML names and returns the
        /// taoServiceResponse XML.
        /// </summary>
        [OperationContract]
        string doOperationTAO(string request, string key);
    }

    public class TAOWebServiceClient : ClientBase<TAOWebService>, TAOWebService
    {
        public TAOWebServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string login(string userName, string password)
        {
            return Channel.login(userName, password);
        }

        public string doOperationTAO(string request, string key)
        {
            return Channel.doOperationTAO(request, key);
        }
    }
}
