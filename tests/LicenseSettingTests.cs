/*
 * Checks LicenseSetting's static store: installation records, updater options and the site where a
 * dependency is installed. It also checks that each change is written to Updater\brisania.config
 * under the test root. ReadSettingsFile loads that file again through
 * LicenseSettingHelper.Initialize, so its asserts see what was saved on disk rather than what is
 * held in memory. Tests share the root with the other classes in the collection, so they remove
 * the records they add and reset the options they set.
 */
using System;
using System.IO;
using System.Linq;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Helpers;
using Brisania.Licensing.Common.Client.Infrastructure;
using Xunit;

namespace Tests
{
    [Collection("root")]
    public class LicenseSettingTests
    {
        private readonly TestRoot _root;

        public LicenseSettingTests(TestRoot root)
        {
            _root = root;
        }

        private LicenseSetting ReadSettingsFile()
        {
            return LicenseSettingHelper.Initialize<LicenseSetting>(Path.Combine(_root.Root, "Updater", "brisania.config"));
        }

        [Fact]
        public void InstallationRecordsAreAddedOnceUpdatedRemovedAndSaved()
        {
            var installation = new Installation { ProductCode = "Records", Directory = "RecordsDir", Version = "1.0.0.0" };
            LicenseSetting.AddInstallation(installation);
            // Adding a record whose Id already exists neither adds a second one nor overwrites the
            // first: its product code stays "Records".
            LicenseSetting.AddInstallations(new[] { new Installation { Id = installation.Id, ProductCode = "Other" } });
            Assert.Single(LicenseSetting.GetInstallations(), x => x.Id == installation.Id);
            Assert.Equal("Records", LicenseSetting.GetInstallation(installation.Id).ProductCode);

            var updatedAt = new DateTime(2026, 1, 2);
            // Only the named arguments are changed on the record with this Id.
            LicenseSetting.UpdateInstallation(installation.Id, description: "Site A", version: "2.1.0.3", updatedAt: updatedAt, patchFiles: new[] { "a.dll" }, beta: true);
            // Lookups by product code ignore case, so "RECORDS" and "records" both find "Records".
            Assert.Equal("2.1.0.3", LicenseSetting.GetInstalledVersion("RECORDS"));
            Assert.Equal("RecordsDir", LicenseSetting.GetInstalledDirectory("records"));

            // Every updated field, including the date, the patch file list and the beta flag, is
            // read back from the file.
            Installation saved = ReadSettingsFile().Installations.Single(x => x.Id == installation.Id);
            Assert.Equal("Site A", saved.Description);
            Assert.Equal("2.1.0.3", saved.Version);
            Assert.Equal(updatedAt, saved.UpdatedAt);
            Assert.Equal(new[] { "a.dll" }, saved.PatchFiles);
            Assert.True(saved.Beta);

            LicenseSetting.RemoveInstallation(installation.Id);
            // Removal takes the record out of memory and out of the saved file, and the version
            // lookup then gives null.
            Assert.DoesNotContain(LicenseSetting.GetInstallations(), x => x.Id == installation.Id);
            Assert.DoesNotContain(ReadSettingsFile().Installations, x => x.Id == installation.Id);
            Assert.Null(LicenseSetting.GetInstalledVersion("Records"));
        }

        [Fact]
        public void UpdaterSettingsAreSavedAndBackupCountFollowsItsRules()
        {
            LicenseSetting.Update(updateAllOnStartup: true, runAsAdministrator: true, isServerInstallation: true, backupFolderName: "MyBackups", betaOnStartup: true, pat: "pat", buildBranchName: "main");
            Assert.True(LicenseSetting.GetUpdateAllOnStartup());
            Assert.True(LicenseSetting.GetRunAsAdministrator());
            Assert.True(LicenseSetting.GetIsServerInstallation());
            Assert.True(LicenseSetting.GetBetaOnStartup());
            Assert.Equal("pat", LicenseSetting.GetPat());
            LicenseSetting saved = ReadSettingsFile();
            Assert.Equal("MyBackups", saved.BackupFolderName);
            Assert.Equal("main", saved.BuildBranchName);

            // A count of 0 or 3 given through Update reads back unchanged.
            LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 0);
            Assert.Equal(0, LicenseSetting.GetBackupSoftwareBeforeUpdateCount());
            LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 3);
            Assert.Equal(3, LicenseSetting.GetBackupSoftwareBeforeUpdateCount());
            // Writing 0 straight to the property, bypassing Update, makes the getter report 5. The
            // getter's answer therefore depends on more than this property.
            LicenseSetting.My.BackupSoftwareBeforeUpdateCount = 0;
            Assert.Equal(5, LicenseSetting.GetBackupSoftwareBeforeUpdateCount());
            // Restores both settings for the other tests.
            LicenseSetting.Update(backupSoftwareBeforeUpdateCount: 0, backupFolderName: "");
        }

        [Fact]
        public void DependencyInstalledInOtherSiteIsKeptPerSiteAndProduct()
        {
            Assert.Null(LicenseSetting.GetSiteApplicationInstalledInOtherSite("Site A", "Api"));
            LicenseSetting.SetSiteApplicationInstalledInOtherSite("Site A", "Api", "Site B");
            // A second call for the same site and product replaces the earlier location, so Site A
            // now maps to Site C. Site B's entry is kept separately.
            LicenseSetting.SetSiteApplicationInstalledInOtherSite("Site A", "Api", "Site C");
            LicenseSetting.SetSiteApplicationInstalledInOtherSite("Site B", "Api", "Site D");
            Assert.Equal("Site C", LicenseSetting.GetSiteApplicationInstalledInOtherSite("Site A", "Api"));
            Assert.Equal("Site D", LicenseSetting.GetSiteApplicationInstalledInOtherSite("Site B", "Api"));
            // Entries are kept per site and product, so another product of Site A has none.
            Assert.Null(LicenseSetting.GetSiteApplicationInstalledInOtherSite("Site A", "Web"));
            // The file holds exactly one entry for Site A, with the latest location.
            Assert.Equal("Site C", ReadSettingsFile().ProductDependencyOtherLocations.Single(x => x.SiteName == "Site A").InstalledAtSiteName);
        }
    }
}
