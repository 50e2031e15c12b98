/*
 * Creates a uniquely named temporary folder, points XDG_CONFIG_HOME at its profile subfolder and
 * the registry path value at the folder, then puts everything back on Dispose. Through
 * RootCollection, xunit creates one instance for all tests in the "root" collection and disposes
 * it after they run.
 */
using System;
using System.IO;
using Brisania.Licensing.Common.Client.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Points the BrisaNia root folder (registry) and the user profile at a temporary folder, for all tests of the collection
    /// </summary>
    public class TestRoot : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each run gets its own folder.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "brisania-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Null when the registry had no value before, which tells Dispose to delete it rather than
        /// restore it.
        /// </summary>
        private readonly object _previous;

        public TestRoot()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "profile"));
            using (var key = OpenKey())
            {
                _previous = key.GetValue(RegistryHelper.PathValueName);
                key.SetValue(RegistryHelper.PathValueName, Root);
            }
        }

        public static RegistryKey OpenKey()
        {
            // Chooses the registry view that matches the OS bitness, whatever the process bitness
            // is.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)
                .CreateSubKey(RegistryHelper.KeyName);
        }

        public void Dispose()
        {
            using (var key = OpenKey())
            {
                if (_previous == null)
                {
                    // With false, a missing value does not throw.
                    key.DeleteValue(RegistryHelper.PathValueName, false);
                }
                else
                {
                    key.SetValue(RegistryHelper.PathValueName, _previous);
                }
            }
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("root")]
    public class RootCollection : ICollectionFixture<TestRoot>
    {
    }
}
