/*
 * Finds the software's install root in the local machine registry. Access failures become
 * RegistryException, and a missing key or empty value becomes InvalidInstallationException.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace Brisania.Licensing.Common.Client.Helpers
{
    public static class RegistryHelper
    {
        public const string KeyName = @"SOFTWARE\BrisaNia";
        public const string PathValueName = "Path";

        /// <summary>
        /// Gets the root folder of the BrisaNia software: HKEY_LOCAL_MACHINE\SOFTWARE\BrisaNia, value Path
        /// </summary>
        public static string GetPath()
        {
            string path;
            try
            {
                // The registry view follows the bitness of the operating system, so a 32-bit
                // process on a 64-bit system reads the 64-bit hive instead of the redirected one.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)
                    .OpenSubKey(KeyName, false))
                {
                    // A missing key gives null through ?., and the check below reports that as an
                    // invalid installation.
                    path = key?.GetValue(PathValueName) as string;
                }
            }
            catch (SecurityException e)
            {
                throw new RegistryException(true, e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new RegistryException(true, e);
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidInstallationException();
            }
            return path;
        }
    }
}
