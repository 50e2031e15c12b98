/*
 * Wraps every server reply in ServerResult: an ErrorMessage plus, in each derived type, a typed
 * Result. The contract names are the server's own and must stay exactly as written. License
 * extends the license result with a signature and RSA public parameters.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Brisania.Licensing.LicenseServerClient.LicenseServer
{
    /// <summary>
    /// ThrowPossibleException treats an empty or null ErrorMessage as success and throws any other
    /// text as ServerResultException.
    /// </summary>
    [DataContract(Name = "ServerResult", Namespace = DataContractNamespaces.Results)]
    public class ServerResult
    {
        [DataMember]
        public string ErrorMessage { get; set; }
    }

    [DataContract(Name = "ServerResultOfClientLicense3OjL8DDZ", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfClientLicense3OjL8DDZ : ServerResult
    {
        [DataMember]
        public ClientLicense Result { get; set; }
    }

    /// <summary>
    /// License derives from the license result, so one object carries ErrorMessage, the
    /// ClientLicense and its signature data. The client service returns it directly.
    /// </summary>
    [DataContract(Name = "License", Namespace = DataContractNamespaces.Results)]
    public class License : ServerResultOfClientLicense3OjL8DDZ
    {
        [DataMember]
        public RSAParameters PublicParameters { get; set; }

        [DataMember]
        public byte[] Signature { get; set; }
    }

    /// <summary>
    /// Carries the ProductInfo returned by GetProductInfo.
    /// </summary>
    [DataContract(Name = "ServerResultOfProductInfoMBxYdpRc", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfProductInfoMBxYdpRc : ServerResult
    {
        [DataMember]
        public ProductInfo Result { get; set; }
    }

    /// <summary>
    /// Carries the product array returned by GetNonLicensedProducts.
    /// </summary>
    [DataContract(Name = "ServerResultOfArrayOfmanager_productVpaD5_SVz", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfArrayOfmanager_productVpaD5_SVz : ServerResult
    {
        [DataMember]
        public manager_product[] Result { get; set; }
    }

    /// <summary>
    /// Carries the ProductVersion returned for GetLatestProductVersionByParameters.
    /// </summary>
    [DataContract(Name = "ServerResultOfProductVersionVpaD5_SVz", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfProductVersionVpaD5_SVz : ServerResult
    {
        [DataMember]
        public ProductVersion Result { get; set; }
    }

    /// <summary>
    /// base64Binary is the XML schema type of a byte array, which is what GetProductVersion
    /// returns.
    /// </summary>
    [DataContract(Name = "ServerResultOfbase64Binary", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfbase64Binary : ServerResult
    {
        [DataMember]
        public byte[] Result { get; set; }
    }

    [DataContract(Name = "ServerResultOfmanager_productVpaD5_SVz", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfmanager_productVpaD5_SVz : ServerResult
    {
    }

    [DataContract(Name = "ServerResultOfArrayOfProductVersionVpaD5_SVz", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfArrayOfProductVersionVpaD5_SVz : ServerResult
    {
    }

    [DataContract(Name = "ServerResultOfMemoryStreamJBqN_P6jM", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfMemoryStreamJBqN_P6jM : ServerResult
    {
    }

    [DataContract(Name = "ServerResultOfArrayOfProductTagH9pGfrFk", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfArrayOfProductTagH9pGfrFk : ServerResult
    {
    }

    [DataContract(Name = "ServerResultOfArrayOfstringuHEDJ7Dj", Namespace = DataContractNamespaces.Results)]
    public class ServerResultOfArrayOfstringuHEDJ7Dj : ServerResult
    {
    }
}
