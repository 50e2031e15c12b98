/*
 * Contract for product installers: a product code, an update flag, and callbacks for install,
 * update and uninstall of an Installation.
 */
using Brisania.Licensing.Common.Client.Infrastructure;

namespace GalbeLia.Infrastructure {
    public interface IProductInstaller {
        string ProductCode { get; }

        bool UpdateInstallation { get; }

        void Installed(Installation installation);

        void Updated(Installation installation);

        void Uninstalled(Installation installation);
    }
}
