using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.LicenseServerClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the licence server stand-in on a free localhost port and points the clients at it
    /// </summary>
    public class LicenseServerFixture : IDisposable
    {
        private readonly Process _server;

        public LicenseServerFixture()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so that the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe");
            _server = Process.Start(new ProcessStartInfo(exe, port.ToString()) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its one line, which it does only after both service
            // hosts are open. This keeps the tests from calling the server before it listens.
            _server.StandardOutput.ReadLine();

            string address = "http://localhost:" + port + "/";
            // These factories are static, so every client created anywhere in the test process now
            // uses this server.
            AuthenticatedClientServiceClient.Default = () => new AuthenticatedClientServiceClient(new BasicHttpBinding(), new EndpointAddress(address + "ClientService"));
            AuthenticatedFileTransferServiceClient.Default = () => new AuthenticatedFileTransferServiceClient(new BasicHttpBinding { TransferMode = TransferMode.Streamed }, new EndpointAddress(address + "FileTransferService"));
        }

        public void Dispose()
        {
            // The server sleeps forever after starting, so killing it is the only way it stops.
            _server.Kill();
            _server.Dispose();
        }
    }

    [Collection("root")]
    public class LicenseServerTests : IClassFixture<LicenseServerFixture>
    {
        private readonly TestRoot _root;

        /// <summary>
        /// IClassFixture makes xUnit create the fixture once for this class. The constructor takes
        /// it only so the server exists before any test runs; it is not stored.
        /// </summary>
        public LicenseServerTests(TestRoot root, LicenseServerFixture server)
        {
            _root = root;
        }

        [Fact]
        public void RefusedLicenseUpdateSavesNoLicenseAndAuthorizesNothing()
        {
            var refused = Assert.Throws<ServerResultException>(() => Licensing.UpdateLicenseAsync("ACTIVATION").GetAwaiter().GetResult());
            Assert.Contains("refused", refused.Message);
            Assert.Contains(Brisania.Licensing.Common.Utils.MachineKey.Get(), refused.Message);
            // After the refusal, no licence is saved in either the machine or the user settings,
            // and no module is authorized.
            Assert.Throws<ServerResultException>(() => Licensing.InitializeProduct("Prod"));
            Assert.Null(LicenseSetting.My.License);
            Assert.Null(UserLicenseSetting.My.License);
            Assert.False(Licensing.GetModuleIsAuthorized(Licensing.GeneralAccessCode));
            Assert.Null(Licensing.GetModuleIsValidUntil("Mod"));
        }

        [Fact]
        public void LicenseStatusAsksTheServerAndEndsInTheRefusal()
        {
            Assert.Throws<ServerResultException>(() => Licensing.GetLicenseStatus("Mod"));
            // A null module code ends in NullReferenceException rather than a server refusal.
            Assert.Throws<NullReferenceException>(() => Licensing.GetLicenseStatus(null));
        }

        [Fact]
        public void InstallationsSyncIsRefused()
        {
            var installation = new Installation { ProductCode = "Synced", Version = "1.2" };
            LicenseSetting.AddInstallation(installation);
            // All three installation calls reach the server and are refused. The record is then
            // removed from the local settings.
            Assert.Throws<ServerResultException>(() => Licensing.UpdateInstallations());
            Assert.Throws<ServerResultException>(() => Licensing.UpdateInstallation(installation));
            Assert.Throws<ServerResultException>(() => Licensing.RemoveInstallation(installation.Id));
            LicenseSetting.RemoveInstallation(installation.Id);
        }

        [Fact]
        public void ProductInfoIsRefused()
        {
            Assert.Throws<ServerResultException>(() => Licensing.GetProduct("Prod"));
            Assert.Throws<ServerResultException>(() => Licensing.GetNonLicensedProducts());
        }

        [Fact]
        public void DownloadIsRefusedBeforeAnyFileIsWritten()
        {
            string path = Path.Combine(_root.Root, "download.zip");
            var downloader = new ProductDownloader();
            // The file-transfer service answers with a fault, which reaches the caller as
            // ServerResultException. The target file must not exist afterwards.
            Assert.Throws<ServerResultException>(() => downloader.DownloadProductVersion("Prod", null, false, path, true, null, null));
            Assert.False(File.Exists(path));
        }
    }
}
