/*
 * Data contracts for a license as the server sends it: a serial with the licensed products and
 * modules, each with its own expiry.
 */
using System;
using System.Runtime.Serialization;

namespace Brisania.Licensing.LicenseServerClient.LicenseServer
{
    [DataContract(Name = "ClientLicense", Namespace = DataContractNamespaces.License)]
    public class ClientLicense
    {
        /// <summary>
        /// Members carry no Name, so renaming a property renames its XML element and breaks reading
        /// the server's data.
        /// </summary>
        [DataMember]
        public string Serial { get; set; }

        [DataMember]
        public LicenseModule[] Modules { get; set; }

        [DataMember]
        public LicenseProduct[] Products { get; set; }
    }

    [DataContract(Name = "LicenseProduct", Namespace = DataContractNamespaces.License)]
    public class LicenseProduct
    {
        [DataMember]
        public DateTime ValidUntil { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string ProductCode { get; set; }
    }

    [DataContract(Name = "LicenseModule", Namespace = DataContractNamespaces.License)]
    public class LicenseModule
    {
        /// <summary>
        /// A module names both its product and itself, so one array can cover modules of several
        /// products.
        /// </summary>
        [DataMember]
        public DateTime ValidUntil { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public string Module { get; set; }

        [DataMember]
        public string ModuleCode { get; set; }
    }
}
