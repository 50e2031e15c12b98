/*
 * Derives a stable machine serial once per process. The upper-cased machine name and the system
 * machine id are hashed with SHA-256, and the first 16 bytes become four dash-separated groups of
 * eight hex digits.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brisania.Licensing.Common.Models;
using Microsoft.Win32;

namespace Brisania.Licensing.Common.Utils
{
    /// <summary>
    /// Serial of this machine: a hash of the machine name and the machine id of the operating system
    /// </summary>
    public static class MachineKey
    {
        /// <summary>
        /// Lazy runs Create only once, even under concurrent calls, and it also caches any
        /// exception Create throws.
        /// </summary>
        private static readonly Lazy<string> Key = new Lazy<string>(Create);

        public static string Get()
        {
            return Key.Value;
        }

        public static ClientSerial GetClientSerial()
        {
            return new ClientSerial(Get());
        }

        private static string Create()
        {
            // Upper-casing keeps the key the same whatever case the machine name is reported in.
            string source = Environment.MachineName.ToUpperInvariant() + "|" + GetMachineId();
            using (var sha = SHA256.Create())
            {
                string hex = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(source)).Take(16).Select(x => x.ToString("X2")));
                // 16 bytes give 32 hex characters, which are cut at 0, 8, 16 and 24 into a
                // 35-character string.
                return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 8, 8)));
            }
        }

        private static string GetMachineId()
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false))
            {
                string machineGuid = key?.GetValue("MachineGuid") as string;
                if (machineGuid != null)
                {
                    return machineGuid;
                }
            }
            // When the registry gives no value, the /etc/machine-id file is read instead, trimmed
            // of surrounding whitespace.
            return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
        }
    }
}
