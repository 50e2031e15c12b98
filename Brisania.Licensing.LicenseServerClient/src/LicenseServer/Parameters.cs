/*
 * Request objects for the license call and the latest-version call of the client service,
 * serialized under the server's results namespace.
 */
using System.Runtime.Serialization;

namespace Brisania.Licensing.LicenseServerClient.LicenseServer
{
    /// <summary>
    /// Sent through GetLicenseByParametersAsync to the server's license call.
    /// </summary>
    [DataContract(Name = "GetLicenseParameters", Namespace = DataContractNamespaces.Results)]
    public class GetLicenseParameters
    {
        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }
    }

    /// <summary>
    /// Sent to GetLatestProductVersionByParameters. The contract and member names must match the
    /// server's for the request to bind.
    /// </summary>
    [DataContract(Name = "GetLatestProductVersionParameters", Namespace = DataContractNamespaces.Results)]
    public class GetLatestProductVersionParameters
    {
        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public string ParentProductCode { get; set; }

        [DataMember]
        public bool Beta { get; set; }
    }

    [DataContract(Name = "GetProductTagsParameters", Namespace = DataContractNamespaces.Results)]
    public class GetProductTagsParameters
    {
    }
}
