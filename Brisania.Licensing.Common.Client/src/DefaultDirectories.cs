/*
 * Resolves the client's working directories beneath one root path. The root is read from the
 * registry through RegistryHelper once and then cached in a static field. Product, temp, log and
 * backup paths are built by combining that root with fixed or configured folder names. The temp
 * lookup, the backup lookups and the log fallback create their folder on demand, so those calls
 * return a path that exists.
 */
namespace Brisania.Licensing.Common.Client
{
    public static class DefaultDirectories
    {
        /// <summary>
        /// Cached registry root. It stays null until the first GetRoot call, and after that call
        /// the registry is not read again.
        /// </summary>
        private static string _root;

        public static string GetRoot(string productCode)
        {
            //when the default product directory is missing, use the installed directory instead
            string registryRoot = GetRoot();
            // Example: root C:\R and product "P" give C:\R\P. Only when that folder is absent does
            // the installed directory from settings replace the product code.
            string currentRoot = System.IO.Path.Combine(registryRoot, productCode);
            if (!System.IO.Directory.Exists(currentRoot))
            {
                string installedDirectory = Infrastructure.LicenseSetting.GetInstalledDirectory(productCode);
                if (installedDirectory != null)
                {
                    return System.IO.Path.Combine(registryRoot, installedDirectory);
                }
            }
            return currentRoot;
        }

        public static string GetRoot()
        {
            if (_root == null)
            {
                _root = Helpers.RegistryHelper.GetPath();
            }
            return _root;
        }

        public static string GetTemp(string productCode)
        {
            var directory = System.IO.Path.Combine(GetRoot(), "temp", productCode);
            // CreateDirectory returns without change when the folder already exists, so every call
            // yields an existing path.
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }

        public static string GetLog()
        {
            var directory = GetRoot();
            var logDirectory = System.IO.Path.Combine(directory, "logs");
            // "logs" is used only if it already exists. Otherwise "log" is returned and created,
            // so a fresh root ends up with "log".
            if (!System.IO.Directory.Exists(logDirectory))
            {
                //fallback on old log directory
                logDirectory = System.IO.Path.Combine(directory, "log");
                System.IO.Directory.CreateDirectory(logDirectory);
            }
            return logDirectory;
        }

        public static string GetBackup()
        {
            var directory = GetRoot();
            var configuredBackup = Infrastructure.LicenseSetting.GetBackupFolderName();
            // A configured folder name takes precedence over both default names and is created if
            // missing.
            if (!string.IsNullOrEmpty(configuredBackup))
            {
                var configDir = System.IO.Path.Combine(directory, configuredBackup);
                System.IO.Directory.CreateDirectory(configDir);
                return configDir;
            }
            var backupDirectory = System.IO.Path.Combine(directory, "Backups");
            if (!System.IO.Directory.Exists(backupDirectory))
            {
                //fallback on old backup directory
                backupDirectory = System.IO.Path.Combine(directory, "Backup");
                System.IO.Directory.CreateDirectory(backupDirectory);
            }
            return backupDirectory;
        }
    }
}
