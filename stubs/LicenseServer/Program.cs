// Stand-in for the maker's licence server, which is not available: hosts the refusing services on localhost.
// Usage: LicenseServer.exe [port] (default 8733); runs until the process is killed.
using System;
using System.ServiceModel;
using System.Threading;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            var baseAddress = new Uri("http://localhost:" + port + "/");

            var clientHost = new ServiceHost(typeof(RefusingClientService), new Uri(baseAddress, "ClientService"));
            clientHost.AddServiceEndpoint(typeof(IClientService), new BasicHttpBinding(), "");
            clientHost.Open();

            var fileTransferHost = new ServiceHost(typeof(RefusingFileTransferService), new Uri(baseAddress, "FileTransferService"));
            fileTransferHost.AddServiceEndpoint(typeof(IFileTransferService), new BasicHttpBinding(), "");
            fileTransferHost.Open();

            Console.WriteLine("Licence server stand-in listening on " + baseAddress);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
