/*
 * Fills in license settings that are still unset: the server-installation flag from the Windows
 * product name, a backup count of 10 and a backup folder named Backups. Values already stored are
 * kept.
 */
using Microsoft.Win32;

namespace GalbeLia.Helper
{
    using Brisania.Licensing.Common.Client.Infrastructure;

    public static class LicenseSettingInitializer
    {
        public static void Initialize()
        {
            if (LicenseSetting.GetIsServerInstallation() == null)
            {
                bool? defaultIsServerInstallation = GetDefaultIsServerInstallation();
                LicenseSetting.Update(isServerInstallation: defaultIsServerInstallation);
            }

            // A stored count of zero is treated as unset and replaced with 10.
            if (LicenseSetting.GetBackupSoftwareBeforeUpdateCount() == 0)
                LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 10);

            if (string.IsNullOrEmpty(LicenseSetting.GetBackupFolderName()))
                LicenseSetting.Update(backupFolderName: "Backups");
        }

        /// <summary>
        /// True only when the ProductName under HKLM's Windows NT CurrentVersion key contains
        /// "server" in any letter case; a missing key or value, or a registry error, gives false.
        /// </summary>
        private static bool GetDefaultIsServerInstallation()
        {
            try
            {
                using (var registry =
                    Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                {
                    string productName = registry?.GetValue("ProductName") as string;
                    if (productName != null && productName.ToLower().Contains("server"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
