// Stand-in for the maker's licence server, which is not available: it refuses every call.
// It never grants a licence and never serves a product version.
using System.ServiceModel;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using DownloadProductVersionRequest = Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.DownloadProductVersionRequest;
using ProductVersionContent = Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.ProductVersionContent;

namespace LicenseServer
{
    /// <summary>
    /// Unlike a real licence server, every operation returns a result that carries only an
    /// ErrorMessage from RefusalMessage. It holds no licence, product or file data.
    /// </summary>
    public class RefusingClientService : IClientService
    {
        public static string RefusalMessage(string serial)
        {
            return "The licence is refused" + (string.IsNullOrEmpty(serial) ? "" : " for serial '" + serial + "'") + ": the licence server grants no licence.";
        }

        private static T Refuse<T>(string serial) where T : ServerResult, new()
        {
            return new T { ErrorMessage = RefusalMessage(serial) };
        }

        public License GetLicenseByParameters(GetLicenseParameters parameters)
        {
            return Refuse<License>(parameters?.Serial);
        }

        public ServerResultOfProductInfoMBxYdpRc GetProductInfo(string productCode)
        {
            return Refuse<ServerResultOfProductInfoMBxYdpRc>(null);
        }

        public ServerResultOfArrayOfmanager_productVpaD5_SVz GetNonLicensedProducts()
        {
            return Refuse<ServerResultOfArrayOfmanager_productVpaD5_SVz>(null);
        }

        public ServerResultOfProductVersionVpaD5_SVz GetLatestProductVersionByParameters(GetLatestProductVersionParameters parameters)
        {
            return Refuse<ServerResultOfProductVersionVpaD5_SVz>(parameters?.Serial);
        }

        public ServerResultOfbase64Binary GetProductVersion(string productCode, int major, int minor, int build, int revision, bool beta)
        {
            return Refuse<ServerResultOfbase64Binary>(null);
        }

        public ServerResult UpdateInstallation(string serial, AccountInstallation accountInstallation)
        {
            return Refuse<ServerResult>(serial);
        }

        public ServerResult SetInstallations(string serial, AccountInstallation[] accountInstallations)
        {
            return Refuse<ServerResult>(serial);
        }

        public ServerResult RemoveInstallation(string serial, string installationCode)
        {
            return Refuse<ServerResult>(serial);
        }
    }

    // Mono hides a thrown FaultException's reason unless exception details are included
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class RefusingFileTransferService : IFileTransferService
    {
        public ProductVersionContent DownloadProductVersion(DownloadProductVersionRequest request)
        {
            throw new FaultException(RefusingClientService.RefusalMessage(request?.Serial));
        }
    }
}
