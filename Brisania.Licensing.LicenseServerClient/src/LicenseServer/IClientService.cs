namespace Brisania.Licensing.LicenseServerClient.LicenseServer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenseServer.IClientService")]
    public interface IClientService {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/Test", ReplyAction="http://tempuri.org/IClientService/TestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductTag[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductTag))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfClientLicense3OjL8DDZ))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfmanager_productVpaD5_SVz))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductInfoMBxYdpRc))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfmanager_productVpaD5_SVz))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductVersionVpaD5_SVz))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductVersionVpaD5_SVz))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfbase64Binary))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfMemoryStreamJBqN_P6jM))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductTagH9pGfrFk))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfstringuHEDJ7Dj))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.InstallationIisConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.IisApplication[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.IisApplication))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.manager_product))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.manager_base))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.manager_product[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductVersion))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductVersion[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ProductVersionContent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.MarshalByRefObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.ClientLicense))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.LicenseModule[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.LicenseModule))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.LicenseProduct[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.LicenseProduct))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Security.Cryptography.RSAParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.MemoryStream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.Stream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.License))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLicenseParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLatestProductVersionParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Brisania.Licensing.LicenseServerClient.LicenseServer.GetProductTagsParameters))]
        object Test(long byteSize);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/Test", ReplyAction="http://tempuri.org/IClientService/TestResponse")]
        System.Threading.Tasks.Task<object> TestAsync(long byteSize);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLicense", ReplyAction="http://tempuri.org/IClientService/GetLicenseResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.License GetLicense(string serial, string machineName, string activationCode, string oldSerial);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLicense", ReplyAction="http://tempuri.org/IClientService/GetLicenseResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.License> GetLicenseAsync(string serial, string machineName, string activationCode, string oldSerial);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLicenseByParameters", ReplyAction="http://tempuri.org/IClientService/GetLicenseByParametersResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.License GetLicenseByParameters(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLicenseParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLicenseByParameters", ReplyAction="http://tempuri.org/IClientService/GetLicenseByParametersResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.License> GetLicenseByParametersAsync(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLicenseParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProduct", ReplyAction="http://tempuri.org/IClientService/GetProductResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfmanager_productVpaD5_SVz GetProduct(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProduct", ReplyAction="http://tempuri.org/IClientService/GetProductResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfmanager_productVpaD5_SVz> GetProductAsync(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductInfo", ReplyAction="http://tempuri.org/IClientService/GetProductInfoResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductInfoMBxYdpRc GetProductInfo(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductInfo", ReplyAction="http://tempuri.org/IClientService/GetProductInfoResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductInfoMBxYdpRc> GetProductInfoAsync(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetNonLicensedProducts", ReplyAction="http://tempuri.org/IClientService/GetNonLicensedProductsResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfmanager_productVpaD5_SVz GetNonLicensedProducts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetNonLicensedProducts", ReplyAction="http://tempuri.org/IClientService/GetNonLicensedProductsResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfmanager_productVpaD5_SVz> GetNonLicensedProductsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLatestProductVersion", ReplyAction="http://tempuri.org/IClientService/GetLatestProductVersionResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductVersionVpaD5_SVz GetLatestProductVersion(string productCode, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLatestProductVersion", ReplyAction="http://tempuri.org/IClientService/GetLatestProductVersionResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductVersionVpaD5_SVz> GetLatestProductVersionAsync(string productCode, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLatestProductVersionByParameters", ReplyAction="http://tempuri.org/IClientService/GetLatestProductVersionByParametersResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductVersionVpaD5_SVz GetLatestProductVersionByParameters(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLatestProductVersionParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetLatestProductVersionByParameters", ReplyAction="http://tempuri.org/IClientService/GetLatestProductVersionByParametersResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfProductVersionVpaD5_SVz> GetLatestProductVersionByParametersAsync(Brisania.Licensing.LicenseServerClient.LicenseServer.GetLatestProductVersionParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/SearchProductVersions", ReplyAction="http://tempuri.org/IClientService/SearchProductVersionsResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductVersionVpaD5_SVz SearchProductVersions(string productCode, System.Nullable<bool> beta, System.Nullable<int> major, System.Nullable<int> minor, System.Nullable<int> build, System.Nullable<int> revision);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/SearchProductVersions", ReplyAction="http://tempuri.org/IClientService/SearchProductVersionsResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductVersionVpaD5_SVz> SearchProductVersionsAsync(string productCode, System.Nullable<bool> beta, System.Nullable<int> major, System.Nullable<int> minor, System.Nullable<int> build, System.Nullable<int> revision);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersion", ReplyAction="http://tempuri.org/IClientService/GetProductVersionResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfbase64Binary GetProductVersion(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersion", ReplyAction="http://tempuri.org/IClientService/GetProductVersionResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfbase64Binary> GetProductVersionAsync(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionStream", ReplyAction="http://tempuri.org/IClientService/GetProductVersionStreamResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfMemoryStreamJBqN_P6jM GetProductVersionStream(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionStream", ReplyAction="http://tempuri.org/IClientService/GetProductVersionStreamResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfMemoryStreamJBqN_P6jM> GetProductVersionStreamAsync(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionContent", ReplyAction="http://tempuri.org/IClientService/GetProductVersionContentResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ProductVersionContent GetProductVersionContent(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionContent", ReplyAction="http://tempuri.org/IClientService/GetProductVersionContentResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ProductVersionContent> GetProductVersionContentAsync(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductTags", ReplyAction="http://tempuri.org/IClientService/GetProductTagsResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductTagH9pGfrFk GetProductTags(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductTags", ReplyAction="http://tempuri.org/IClientService/GetProductTagsResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductTagH9pGfrFk> GetProductTagsAsync(string productCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductTagsByParameters", ReplyAction="http://tempuri.org/IClientService/GetProductTagsByParametersResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductTagH9pGfrFk GetProductTagsByParameters(Brisania.Licensing.LicenseServerClient.LicenseServer.GetProductTagsParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductTagsByParameters", ReplyAction="http://tempuri.org/IClientService/GetProductTagsByParametersResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfProductTagH9pGfrFk> GetProductTagsByParametersAsync(Brisania.Licensing.LicenseServerClient.LicenseServer.GetProductTagsParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionFiles", ReplyAction="http://tempuri.org/IClientService/GetProductVersionFilesResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfstringuHEDJ7Dj GetProductVersionFiles(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetProductVersionFiles", ReplyAction="http://tempuri.org/IClientService/GetProductVersionFilesResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfArrayOfstringuHEDJ7Dj> GetProductVersionFilesAsync(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetEncryptedProductVersion", ReplyAction="http://tempuri.org/IClientService/GetEncryptedProductVersionResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfbase64Binary GetEncryptedProductVersion(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetEncryptedProductVersion", ReplyAction="http://tempuri.org/IClientService/GetEncryptedProductVersionResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResultOfbase64Binary> GetEncryptedProductVersionAsync(string productCode, int major, int minor, int build, int revision, bool beta);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/UpdateInstallation", ReplyAction="http://tempuri.org/IClientService/UpdateInstallationResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult UpdateInstallation(string serial, Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation accountInstallation);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/UpdateInstallation", ReplyAction="http://tempuri.org/IClientService/UpdateInstallationResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult> UpdateInstallationAsync(string serial, Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation accountInstallation);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/SetInstallations", ReplyAction="http://tempuri.org/IClientService/SetInstallationsResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult SetInstallations(string serial, Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation[] accountInstallations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/SetInstallations", ReplyAction="http://tempuri.org/IClientService/SetInstallationsResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult> SetInstallationsAsync(string serial, Brisania.Licensing.LicenseServerClient.LicenseServer.AccountInstallation[] accountInstallations);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/RemoveInstallation", ReplyAction="http://tempuri.org/IClientService/RemoveInstallationResponse")]
        Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult RemoveInstallation(string serial, string installationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/RemoveInstallation", ReplyAction="http://tempuri.org/IClientService/RemoveInstallationResponse")]
        System.Threading.Tasks.Task<Brisania.Licensing.LicenseServerClient.LicenseServer.ServerResult> RemoveInstallationAsync(string serial, string installationCode);
    }
}
