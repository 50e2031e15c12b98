// Stand-in for the maker's licence server, which is not available: its service contracts, server side, with only the operations this product calls.
// Names, actions and data contracts are those of the client's contracts in Brisania.Licensing.LicenseServerClient.
using System.ServiceModel;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using DownloadProductVersionRequest = Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.DownloadProductVersionRequest;
using ProductVersionContent = Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.ProductVersionContent;

namespace LicenseServer
{
    [ServiceContract(Name = "IClientService", Namespace = "http://tempuri.org/")]
    public interface IClientService
    {
        [OperationContract(Action = "http://tempuri.org/IClientService/GetLicenseByParameters", ReplyAction = "http://tempuri.org/IClientService/GetLicenseByParametersResponse")]
        License GetLicenseByParameters(GetLicenseParameters parameters);

        [OperationContract(Action = "http://tempuri.org/IClientService/GetProductInfo", ReplyAction = "http://tempuri.org/IClientService/GetProductInfoResponse")]
        ServerResultOfProductInfoMBxYdpRc GetProductInfo(string productCode);

        [OperationContract(Action = "http://tempuri.org/IClientService/GetNonLicensedProducts", ReplyAction = "http://tempuri.org/IClientService/GetNonLicensedProductsResponse")]
        ServerResultOfArrayOfmanager_productVpaD5_SVz GetNonLicensedProducts();

        [OperationContract(Action = "http://tempuri.org/IClientService/GetLatestProductVersionByParameters", ReplyAction = "http://tempuri.org/IClientService/GetLatestProductVersionByParametersResponse")]
        ServerResultOfProductVersionVpaD5_SVz GetLatestProductVersionByParameters(GetLatestProductVersionParameters parameters);

        [OperationContract(Action = "http://tempuri.org/IClientService/GetProductVersion", ReplyAction = "http://tempuri.org/IClientService/GetProductVersionResponse")]
        ServerResultOfbase64Binary GetProductVersion(string productCode, int major, int minor, int build, int revision, bool beta);

        [OperationContract(Action = "http://tempuri.org/IClientService/UpdateInstallation", ReplyAction = "http://tempuri.org/IClientService/UpdateInstallationResponse")]
        ServerResult UpdateInstallation(string serial, AccountInstallation accountInstallation);

        [OperationContract(Action = "http://tempuri.org/IClientService/SetInstallations", ReplyAction = "http://tempuri.org/IClientService/SetInstallationsResponse")]
        ServerResult SetInstallations(string serial, AccountInstallation[] accountInstallations);

        [OperationContract(Action = "http://tempuri.org/IClientService/RemoveInstallation", ReplyAction = "http://tempuri.org/IClientService/RemoveInstallationResponse")]
        ServerResult RemoveInstallation(string serial, string installationCode);
    }

    [ServiceContract(Name = "IFileTransferService", Namespace = "http://tempuri.org/")]
    public interface IFileTransferService
    {
        [OperationContract(Action = "http://tempuri.org/IFileTransferService/DownloadProductVersion", ReplyAction = "http://tempuri.org/IFileTransferService/DownloadProductVersionResponse")]
        ProductVersionContent DownloadProductVersion(DownloadProductVersionRequest request);
    }
}
