/*
 * Four application-pool identity choices, with implicit values starting at zero.
 */
namespace Brisania.Licensing.Common.Models.Constants
{
    public enum AppPoolIdentity
    {
        ApplicationPoolIdentity,
        LocalService,
        LocalSystem,
        NetworkService,
    }
}
