// Small replacement of the Podosat7 web service, written from its callers (CallaTia's MainWindow.DownloadFiles
// through PodosatControls.Podosat7WebService.ServiceClient). It serves the same SOAP contract over BasicHttpBinding.
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Threading;

namespace Podosat7Service
{
    [ServiceContract(Name = "IPodosat7Service", Namespace = "http://tempuri.org/")]
    public interface IPodosat7Service
    {
        [OperationContract]
        byte[] DownloadProjectFiles(string projectId);
    }

    public class Podosat7Service : IPodosat7Service
    {
        // The zip of <ProjectsRoot>/<id>, its files at the top: CallaTia extracts it into <DownloadPath><id>\<id>.
        public byte[] DownloadProjectFiles(string projectId)
        {
            string folder = Path.Combine(ConfigurationManager.AppSettings["ProjectsRoot"], projectId);
            string zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            ZipFile.CreateFromDirectory(folder, zipPath);
            byte[] data = File.ReadAllBytes(zipPath);
            File.Delete(zipPath);
            return data;
        }
    }

    class Program
    {
        static void Main()
        {
            string address = ConfigurationManager.AppSettings["Podosat7ServiceAddress"];
            using (var host = new ServiceHost(typeof(Podosat7Service)))
            {
                host.AddServiceEndpoint(typeof(IPodosat7Service), new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue }, address);
                host.Open();
                Console.WriteLine("Podosat7Service : " + address);
                Console.WriteLine("Ctrl+C pour arrêter.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
