namespace Brisania.Licensing.LicenseServerClient
{
    // Data contract namespaces of the licence server's types, shared by the client's contracts.
    internal static class DataContractNamespaces
    {
        public const string Results = "http://schemas.datacontract.org/2004/07/Brisania.Licensing.LicenseServer.Models";
        public const string License = "http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure";
        public const string Manager = "http://schemas.datacontract.org/2004/07/Brisania.Licensing.Common.Models.Entities.Manager";
    }
}
