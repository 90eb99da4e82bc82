using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PodosatControls.Podosat7WebService
{
    /// <summary>
    /// Contract of the Podosat7 web service: the project archive, as the zip of the project's folder.
    /// </summary>
    [ServiceContract(Name = "IPodosat7Service", Namespace = "http://tempuri.org/")]
    public interface IPodosat7Service
    {
        [OperationContract]
        byte[] DownloadProjectFiles(string projectId);
    }

    /// <summary>
    /// Client of the Podosat7 web service. Tools.GenerateServiceReference builds it with its binding and address.
    /// </summary>
    public class ServiceClient : ClientBase<IPodosat7Service>, IPodosat7Service
    {
        public ServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public byte[] DownloadProjectFiles(string projectId)
        {
            return Channel.DownloadProjectFiles(projectId);
        }
    }
}
