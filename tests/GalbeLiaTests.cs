/*
 * Exercises the GalbeLia installer helpers against folders under the shared test root. It covers
 * backup rotation and listing in ProductInstaller, wildcard matching of file names, zipping and
 * unzipping with progress callbacks, folder copying, reading IIS sites from a given
 * applicationHost.config, and removal of a Revit add-in file on uninstall. NewFolderWithFiles
 * builds a small site folder that serves as the source for the backup and zip tests. Settings a
 * test changes are reset in a finally block, because the root and LicenseSetting are shared with
 * other test classes in the collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Brisania.Licensing.Common.Client.Infrastructure;
using BrisaNia_Infrastructure.Serialization;
using GalbeLia;
using GalbeLia.Helper;
using GalbeLia.Infrastructure.RevitModules;
using Microsoft.Web.Administration;
using Xunit;

namespace Tests
{
    [Collection("root")]
    public class GalbeLiaTests
    {
        private readonly TestRoot _root;

        public GalbeLiaTests(TestRoot root)
        {
            _root = root;
        }

        /// <summary>
        /// Builds root\name holding a web.config and a 50,000-byte bin\app.dll. The (byte) cast
        /// wraps, so the bytes run 0..255 and repeat (x = 256 gives 0, x = 300 gives 44).
        /// </summary>
        private string NewFolderWithFiles(string name)
        {
            string folder = Path.Combine(_root.Root, name);
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            File.WriteAllText(Path.Combine(folder, "web.config"), "<configuration />");
            File.WriteAllBytes(Path.Combine(folder, "bin", "app.dll"), Enumerable.Range(0, 50000).Select(x => (byte)x).ToArray());
            return folder;
        }

        [Fact]
        public void BackupsRotatePastTheConfiguredCountAndAreListed()
        {
            var installation = new Installation { ProductCode = "Backed", Directory = NewFolderWithFiles("Backed") };
            LicenseSetting.AddInstallation(installation);
            // Keeps at most 2 backups and stores them under root\RotatedBackups.
            LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 2, backupFolderName: "RotatedBackups");
            try
            {
                var installer = new ProductInstaller(installation);
                // GetBackups throws ValidationException while no backup has been made.
                Assert.Throws<ValidationException>(() => installer.GetBackups());

                string[] backups = new[] { "1.0", "1.1", "1.2" }.Select(version =>
                {
                    string backup = installer.BackupInstallation(version);
                    // Spaces the three backups more than a second apart so that their times differ
                    // and their order is fixed.
                    Thread.Sleep(1100);
                    return backup;
                }).ToArray();

                // With a limit of 2, making the third backup (1.2) deletes the oldest one (1.0).
                // GetBackups then lists the remaining two newest first.
                Assert.False(File.Exists(backups[0]));
                Assert.True(File.Exists(backups[1]));
                Assert.True(File.Exists(backups[2]));
                Assert.Equal(new[] { backups[2], backups[1] }, installer.GetBackups().Select(x => x.Path));
                // Display is the version, spaces, "at", then a date and an hours:minutes time. The
                // unescaped dots in the pattern match any separator.
                Assert.Matches(@"^1\.2 +at \d\d.\d\d.\d{4} \d\d:\d\d$", installer.GetBackups()[0].Display);

                // A count of 0 turns backups off, so BackupInstallation returns null and writes
                // nothing.
                LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 0);
                Assert.Null(installer.BackupInstallation("1.3"));
            }
            finally
            {
                // Resets both settings so later tests see no backup limit and the default backup
                // folder name.
                LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 0, backupFolderName: "");
                LicenseSetting.RemoveInstallation(installation.Id);
            }
        }

        [Fact]
        public void CopyOncePatternsMatchWildcards()
        {
            // Matching ignores case ("Web.Config" matches "*.config"), and one matching pattern
            // out of the list is enough.
            Assert.True(ProductInstaller.IsValidForAnyPattern("Web.Config", new[] { "*.json", "*.config" }));
            // "?" stands for exactly one character, so "app1" matches and "app12" does not.
            Assert.True(ProductInstaller.IsValidForAnyPattern("app1.json", new[] { "app?.json" }));
            Assert.False(ProductInstaller.IsValidForAnyPattern("app12.json", new[] { "app?.json" }));
            // A null pattern list gives false rather than an exception.
            Assert.False(ProductInstaller.IsValidForAnyPattern("web.config", null));
        }

        [Fact]
        public void ZipRoundTripReportsProgressUpToOne()
        {
            string source = NewFolderWithFiles("Zipped");
            string zip = Path.Combine(_root.Root, "zipped.zip");
            string target = Path.Combine(_root.Root, "Unzipped");
            double created = 0, extracted = 0;
            // Each callback receives the progress so far; only the last value is kept, and it must
            // be exactly 1.
            ZipFileWithProgress.CreateFromDirectory(source, zip, progress => created = progress);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                // Adds an empty directory entry so extraction is also checked for creating empty
                // folders.
                archive.CreateEntry("logs/");
            }
            Directory.CreateDirectory(target);
            // The target already holds a different web.config. The assert on the extracted
            // web.config shows that extraction overwrites it with the zipped copy.
            File.WriteAllText(Path.Combine(target, "web.config"), "<configuration><appSettings /></configuration>");
            ZipFileWithProgress.ExtractToDirectory(zip, target, progress => extracted = progress);

            Assert.Equal(1, created);
            Assert.Equal(1, extracted);
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, "bin", "app.dll")), File.ReadAllBytes(Path.Combine(target, "bin", "app.dll")));
            Assert.Equal("<configuration />", File.ReadAllText(Path.Combine(target, "web.config")));
            Assert.True(Directory.Exists(Path.Combine(target, "logs")));
        }

        [Fact]
        public void CopyAllFilesCreatesTheDestinationFolder()
        {
            string source = Path.Combine(_root.Root, "FlatSource");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "web.config"), "<configuration />");
            // The target folder is not created beforehand, so CopyAllFiles must create it.
            string target = Path.Combine(_root.Root, "FlatTarget");

            FileHelper.CopyAllFiles(source, target);

            Assert.Equal("<configuration />", File.ReadAllText(Path.Combine(target, "web.config")));
        }

        [Fact]
        public void ApplicationOfASiteWithoutWebBindingHasNoUrl()
        {
            string config = Path.Combine(_root.Root, "applicationHost.config");
            // A site with two applications whose only binding is http on port 8080 with an empty
            // host name. The assert expects every application of this site to get a null Url.
            File.WriteAllText(config, "<configuration><system.applicationHost><sites><site name=\"Intranet\"><application path=\"/\" /><application path=\"/app\" />"
                + "<bindings><binding protocol=\"http\" bindingInformation=\"*:8080:\" /></bindings></site></sites></system.applicationHost></configuration>");

            // The factory makes IisViewModel read this test file through ServerManager's
            // config-path constructor, instead of the machine's IIS configuration.
            var iis = new IisViewModel(null, () => new ServerManager(config));

            Assert.All(iis.Sites.Single().Applications, x => Assert.Null(x.Url));
        }

        [Fact]
        public void RevitAddinFileIsRemovedWhenNoModuleIsLicensed()
        {
            // These environment variables are changed for the whole test process and stay set
            // after the test. The add-in paths below expand under the test root.
            Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(_root.Root, "programdata"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(_root.Root, "appdata"));
            string addins = Path.Combine(Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\Autodesk\\Revit\\Addins"), "2024");
            Directory.CreateDirectory(addins);
            File.WriteAllText(Path.Combine(addins, "BrisaNia.addin"), "<RevitAddIns />");
            string product = Path.Combine(_root.Root, "RevitModules2024", "Addins");
            Directory.CreateDirectory(product);
            // The product's Addins folder holds a template.addin that lists one module.
            XmlSerialization.Serialize(Path.Combine(product, "template.addin"), new RevitAddIns { AddIns = new[] { new RevitAddIn { Code = "Algemeen", Name = "General", Assembly = "General.dll" } } }, typeof(RevitAddIns));

            // After Uninstalled runs for RevitModules2024, the BrisaNia.addin file in the Revit
            // 2024 Addins folder must be gone.
            new RevitModulesInstaller().Uninstalled(new Installation { ProductCode = "RevitModules2024", ParentProductCode = "RevitModules" });

            Assert.False(File.Exists(Path.Combine(addins, "BrisaNia.addin")));
        }
    }
}
