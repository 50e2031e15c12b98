/*
 * Names shared by license serialization: the XML root element name and the data-contract
 * namespace.
 */
namespace Brisania.Licensing.Common.Models
{
    // ReSharper disable once InconsistentNaming
    public class LicenseSettingConstants
    {
        public const string RootElementName = "Setting";
        public const string Namespace = "http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure";
    }
}
