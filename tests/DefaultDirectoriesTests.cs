/*
 * Checks how DefaultDirectories builds folder paths from the root path stored in the registry,
 * which the shared TestRoot points at a test folder. Tests in the "root" xUnit collection run one
 * at a time against that one root, so folders, settings and registry values changed here stay
 * visible to later tests. A test that changes a registry value or setting puts it back before it
 * ends.
 */
using System.IO;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Helpers;
using Brisania.Licensing.Common.Client.Infrastructure;
using Xunit;

namespace Tests
{
    [Collection("root")]
    public class DefaultDirectoriesTests
    {
        private readonly TestRoot _root;

        public DefaultDirectoriesTests(TestRoot root)
        {
            _root = root;
        }

        [Fact]
        public void FoldersComeFromTheRegistryRoot()
        {
            Assert.Equal(_root.Root, DefaultDirectories.GetRoot());
            // GetTemp("Prod") gives root\temp\Prod, and the next assert shows that the call also
            // creates that folder.
            Assert.Equal(Path.Combine(_root.Root, "temp", "Prod"), DefaultDirectories.GetTemp("Prod"));
            Assert.True(Directory.Exists(DefaultDirectories.GetTemp("Prod")));
            // The log folder is root\log while no root\logs folder exists. Once root\logs is
            // created, the same call returns it instead. The logs folder is left in place
            // afterwards.
            Assert.Equal(Path.Combine(_root.Root, "log"), DefaultDirectories.GetLog());
            Directory.CreateDirectory(Path.Combine(_root.Root, "logs"));
            Assert.Equal(Path.Combine(_root.Root, "logs"), DefaultDirectories.GetLog());
        }

        [Fact]
        public void BackupFolderIsTheConfiguredOneOrBackupsOrBackup()
        {
            // A configured backup folder name is taken relative to the root, so "Saved" gives
            // root\Saved.
            LicenseSetting.Update(backupFolderName: "Saved");
            Assert.Equal(Path.Combine(_root.Root, "Saved"), DefaultDirectories.GetBackup());
            // An empty name falls back to root\Backup. Root\Backups is created only after this
            // assert, because once that folder exists it is returned instead of Backup.
            LicenseSetting.Update(backupFolderName: "");
            Assert.Equal(Path.Combine(_root.Root, "Backup"), DefaultDirectories.GetBackup());
            Directory.CreateDirectory(Path.Combine(_root.Root, "Backups"));
            Assert.Equal(Path.Combine(_root.Root, "Backups"), DefaultDirectories.GetBackup());
        }

        [Fact]
        public void ProductRootFallsBackToTheInstalledDirectory()
        {
            // With no installation record and no folder, the product root is root plus the product
            // code.
            Assert.Equal(Path.Combine(_root.Root, "Lone"), DefaultDirectories.GetRoot("Lone"));
            var installation = new Installation { ProductCode = "Moved", Directory = "MovedHere" };
            // A recorded installation's Directory is taken relative to the root while root\Moved
            // does not exist. Once root\Moved exists, it takes precedence over the recorded
            // directory.
            LicenseSetting.AddInstallation(installation);
            Assert.Equal(Path.Combine(_root.Root, "MovedHere"), DefaultDirectories.GetRoot("Moved"));
            Directory.CreateDirectory(Path.Combine(_root.Root, "Moved"));
            Assert.Equal(Path.Combine(_root.Root, "Moved"), DefaultDirectories.GetRoot("Moved"));
            LicenseSetting.RemoveInstallation(installation.Id);
        }

        [Fact]
        public void MissingRegistryValueIsAnInvalidInstallation()
        {
            using (var key = TestRoot.OpenKey())
            {
                // With the path value deleted from the test key, RegistryHelper.GetPath throws
                // InvalidInstallationException.
                key.DeleteValue(RegistryHelper.PathValueName);
            }
            try
            {
                Assert.Throws<InvalidInstallationException>(() => RegistryHelper.GetPath());
            }
            finally
            {
                // Restores the value to the test root so later tests in the collection can still
                // find it.
                using (var key = TestRoot.OpenKey())
                {
                    key.SetValue(RegistryHelper.PathValueName, _root.Root);
                }
            }
        }
    }
}
