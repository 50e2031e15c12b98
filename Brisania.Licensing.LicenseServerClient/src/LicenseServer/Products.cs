/*
 * Data contracts for the server's product records: products in the manager namespace, product info
 * with parent, children and dependency codes, version numbers and installation records. Contract
 * names, namespaces and member names must match the server's XML exactly, because data contract
 * serialization matches by name.
 */
using System;
using System.Runtime.Serialization;

namespace Brisania.Licensing.LicenseServerClient.LicenseServer
{
    /// <summary>
    /// Base of the manager records. With data contract inheritance, Id is written before the
    /// derived members.
    /// </summary>
    [DataContract(Name = "manager_base", Namespace = DataContractNamespaces.Manager)]
    public class manager_base
    {
        [DataMember]
        public int Id { get; set; }
    }

    [DataContract(Name = "manager_product", Namespace = DataContractNamespaces.Manager)]
    public class manager_product : manager_base
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Product { get; set; }

        /// <summary>
        /// Nullable, so a product record can arrive without a parent id.
        /// </summary>
        [DataMember]
        public int? ParentProductId { get; set; }

        [DataMember]
        public string DefaultDirectory { get; set; }

        [DataMember]
        public bool AllowOtherDefaultDirectory { get; set; }

        [DataMember]
        public string IisDefaultApplicationPath { get; set; }

        [DataMember]
        public string IisAppPoolName { get; set; }

        [DataMember]
        public string IisAppPoolNetClrVersion { get; set; }

        [DataMember]
        public string IisAppPoolManagedPipelineMode { get; set; }

        [DataMember]
        public string IisAppPoolIdentity { get; set; }
    }

    /// <summary>
    /// Returned inside GetProductInfo's result. Parent and Children are full product records, while
    /// dependencies are given only by code.
    /// </summary>
    [DataContract(Name = "ProductInfo", Namespace = DataContractNamespaces.Results)]
    public class ProductInfo
    {
        [DataMember]
        public manager_product Product { get; set; }

        [DataMember]
        public manager_product Parent { get; set; }

        [DataMember]
        public manager_product[] Children { get; set; }

        [DataMember]
        public string[] ProductDependencyCodes { get; set; }
    }

    /// <summary>
    /// Returned by GetLatestProductVersionByParameters. ProductVersionInfo copies the four numbers
    /// but not Beta.
    /// </summary>
    [DataContract(Name = "ProductVersion", Namespace = DataContractNamespaces.Manager)]
    public class ProductVersion
    {
        [DataMember]
        public int Major { get; set; }

        [DataMember]
        public int Minor { get; set; }

        [DataMember]
        public int Build { get; set; }

        [DataMember]
        public int Revision { get; set; }

        [DataMember]
        public bool Beta { get; set; }
    }

    [DataContract(Name = "ProductTag", Namespace = DataContractNamespaces.Manager)]
    public class ProductTag
    {
    }

    [DataContract(Name = "ProductVersionContent", Namespace = DataContractNamespaces.Results)]
    public class ProductVersionContent
    {
    }

    /// <summary>
    /// Sent to UpdateInstallation and SetInstallations. It holds the installed version as four
    /// numbers plus a Beta flag, like ProductVersion.
    /// </summary>
    [DataContract(Name = "AccountInstallation", Namespace = DataContractNamespaces.Results)]
    public class AccountInstallation
    {
        [DataMember]
        public string InstallationCode { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public string InstallationDescription { get; set; }

        [DataMember]
        public DateTime InstallationUpdatedAt { get; set; }

        [DataMember]
        public int Major { get; set; }

        [DataMember]
        public int Minor { get; set; }

        [DataMember]
        public int Build { get; set; }

        [DataMember]
        public int Revision { get; set; }

        [DataMember]
        public bool Beta { get; set; }
    }

    [DataContract(Name = "InstallationIisConfiguration", Namespace = DataContractNamespaces.Results)]
    public class InstallationIisConfiguration
    {
    }

    [DataContract(Name = "IisApplication", Namespace = DataContractNamespaces.Results)]
    public class IisApplication
    {
    }
}
