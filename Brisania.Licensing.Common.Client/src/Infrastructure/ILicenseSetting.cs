/*
 * Lets settings classes expose the License object they store.
 */
using Brisania.Licensing.LicenseServerClient.LicenseServer;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	public interface ILicenseSetting
	{
		License License { get; set; }
	}
}
