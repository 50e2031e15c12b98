namespace Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenseServerFileTransfer.IFileTransferService")]
    public interface IFileTransferService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileTransferService/DownloadProductVersion", ReplyAction="http://tempuri.org/IFileTransferService/DownloadProductVersionResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.ProductVersionContent DownloadProductVersion(Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.DownloadProductVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFileTransferService/DownloadProductVersion", ReplyAction="http://tempuri.org/IFileTransferService/DownloadProductVersionResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.ProductVersionContent> DownloadProductVersionAsync(Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.DownloadProductVersionRequest request);
    }
}
