/*
 * Names the three possible outcomes of reading a license.
 */
namespace Brisania.Licensing.Common.Client.Entities
{
    public enum ReadLicenseResult
    {
        DidNothing,
        ReadLocalLicense,
        ReceivedUpdatedLicense
    }
}
