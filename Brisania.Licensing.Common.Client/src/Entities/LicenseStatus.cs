/*
 * Names the four states a license can be reported in.
 */
namespace Brisania.Licensing.Common.Client.Entities
{
    public enum LicenseStatus
    {
        Valid,
        ExpireSoon,
        Expired,
        Invalid
    }
}
