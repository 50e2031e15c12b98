/*
 * Keeps one lazily loaded LicenseSetting, read from brisania.config under the Updater folder, and
 * exposes static accessors over it for installations, updater options, license data and cross-site
 * product locations. Methods that change settings edit the shared My instance and then call Save,
 * which writes the whole object under the same lock used for loading. License queries consult
 * UserLicenseSetting first and fall back to this setting. SaveLicense picks one of the two by
 * whether the serial carries a LicenseCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brisania.Licensing.Common.Client.Entities;
using Brisania.Licensing.Common.Client.Helpers;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using System.IO;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	[DataContract(Name="Setting", Namespace="http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure")]
	public class LicenseSetting : LicenseSettingBase
	{
		/// <summary>
		/// Fixed location of the settings file, used by My for loading and by Save for writing.
		/// </summary>
		private static readonly string ConfigPath = Path.Combine(DefaultDirectories.GetRoot(), "Updater", "brisania.config");

		/// <summary>
		/// Guards both the first load of _my and each write, so a save never overlaps
		/// initialization.
		/// </summary>
		private static readonly object LockObject = new object();

		private static LicenseSetting _my;

		[DataMember]
		public List<Installation> Installations { get; set; }

		[DataMember]
		public bool UpdateAllOnStartup { get; set; }

		[DataMember]
		public bool BetaOnStartup { get; set; }

		[DataMember]
		public bool MasterOnStartup { get; set; }

		[DataMember]
		public string Pat { get; set; }

		[DataMember]
		public string BuildBranchName { get; set; }

		[DataMember]
		public bool BackupSoftwareBeforeUpdate { get; set; }

		[DataMember]
		public int BackupSoftwareBeforeUpdateCount { get; set; }

		[DataMember]
		public bool RunAsAdministrator { get; set; }

		[DataMember]
		public bool? IsServerInstallation { get; set; }

		[DataMember]
		public string BackupFolderName { get; set; }

		[DataMember]
		public List<ProductDependencyOtherLocation> ProductDependencyOtherLocations { get; set; }

		public static bool HasActiveLicense
		{
			get
			{
				// A current license in either UserLicenseSetting or this setting is enough; the
				// user setting is checked first.
				if (UserLicenseSetting.My.GetHasActiveLicense())
				{
					return true;
				}
				return LicenseSetting.My.GetHasActiveLicense();
			}
		}

		internal static LicenseSetting My
		{
			get
			{
				lock (LicenseSetting.LockObject)
				{
					// Loads only on the first read. Later reads return the cached object, so
					// changes made to the file elsewhere are not seen.
					if (LicenseSetting._my == null)
					{
						LicenseSetting._my = LicenseSettingHelper.Initialize<LicenseSetting>(LicenseSetting.ConfigPath);
					}
				}
				return LicenseSetting._my;
			}
		}

		internal static void Save()
		{
			lock (LicenseSetting.LockObject)
			{
				LicenseSerialization.Serialize<LicenseSetting>(LicenseSetting.ConfigPath, LicenseSetting._my);
			}
		}

		internal static void SaveLicense(License license)
		{
			// Casts the license to its server result type and checks the serial's LicenseCode.
			// Null stores the license here; any other value stores it in UserLicenseSetting. A
			// license of another runtime type makes the cast throw InvalidCastException.
			if (((Brisania.Licensing.Common.Models.ClientSerial)((ServerResultOfClientLicense3OjL8DDZ)license).Result.Serial).LicenseCode == null)
			{
				LicenseSetting.My.License = license;
				LicenseSetting.Save();
				return;
			}
			UserLicenseSetting.My.License = license;
			UserLicenseSetting.Save();
		}

		public static LicenseProduct[] GetLicenseProducts()
		{
			// Falls back to this setting when UserLicenseSetting.My is null or holds no products,
			// because ?? also catches a null array from GetLicenseProductsAsArray.
			return UserLicenseSetting.My?.GetLicenseProductsAsArray() ?? LicenseSetting.My.GetLicenseProductsAsArray();
		}

		public static LicenseModule[] GetLicenseModules()
		{
			return UserLicenseSetting.My?.GetLicenseModulesAsArray() ?? LicenseSetting.My.GetLicenseModulesAsArray();
		}

		public static void RemoveInstallation(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return;
			}
			// A file without installations yields a null list. Replacing it with an empty one
			// keeps the query below from throwing; the save happens even when no entry matched.
			if (LicenseSetting.My.Installations == null)
			{
				LicenseSetting.My.Installations = new List<Installation>();
			}
			Installation installation = (
				from x in LicenseSetting.My.Installations
				where x.Id == id
				select x).SingleOrDefault();
			if (installation != null)
			{
				LicenseSetting.My.Installations.Remove(installation);
			}
			LicenseSetting.Save();
		}

		public static void AddInstallation(Installation installation)
		{
			LicenseSetting.AddInstallations(new Installation[] { installation });
		}

		public static void AddInstallations(IEnumerable<Installation> installations)
		{
			if (installations == null)
			{
				return;
			}
			if (LicenseSetting.My.Installations == null)
			{
				LicenseSetting.My.Installations = new List<Installation>();
			}
			foreach (Installation installation in installations)
			{
				// Skips entries whose Id is already stored, including repeats within the same call
				// once the first copy was added. SingleOrDefault throws InvalidOperationException
				// if the stored list already holds two entries with that Id.
				if ((
					from x in LicenseSetting.My.Installations
					where x.Id == installation.Id
					select x).SingleOrDefault() != null)
				{
					continue;
				}
				LicenseSetting.My.Installations.Add(installation);
			}
			LicenseSetting.Save();
		}

		public static Installation[] GetInstallations()
		{
			if (LicenseSetting.My.Installations == null)
			{
				LicenseSetting.My.Installations = new List<Installation>();
			}
			// Returns a new array, so callers can't add or remove entries. Each element is still
			// the stored Installation, and changes to it persist on the next Save.
			return LicenseSetting.My.Installations.ToArray();
		}

		public static Installation GetInstallation(string id)
		{
			// Single throws InvalidOperationException when no installation, or more than one, has
			// this id.
			return (
				from x in LicenseSetting.GetInstallations()
				where x.Id == id
				select x).Single();
		}

		public static void UpdateInstallation(string id, string description = null, string version = null, DateTime? updatedAt = null, string[] patchFiles = null, string productDescription = null, bool? beta = null)
		{
			Installation installation = LicenseSetting.GetInstallation(id);
			if (description != null)
			{
				installation.Description = description;
			}
			if (version != null)
			{
				installation.Version = version;
			}
			if (updatedAt.HasValue)
			{
				installation.UpdatedAt = updatedAt.Value;
			}
			if (patchFiles != null)
			{
				installation.PatchFiles = patchFiles;
			}
			if (productDescription != null)
			{
				installation.ProductDescription = productDescription;
			}
			if (beta.HasValue)
			{
				installation.Beta = beta.Value;
			}
			LicenseSetting.Save();
		}

		public static string GetInstalledVersion(string productCode)
		{
			return (
				from x in LicenseSetting.GetInstallations()
				where x.ProductCode.ToLower() == productCode.ToLower()
				select x.Version).FirstOrDefault();
		}

		public static string GetInstalledDirectory(string productCode)
		{
			return (
				from x in LicenseSetting.GetInstallations()
				where x.ProductCode.ToLower() == productCode.ToLower()
				select x.Directory).FirstOrDefault();
		}

		/// <summary>
		/// Applies only the arguments that carry a value, then saves the whole setting once.
		/// </summary>
		public static void Update(bool? updateAllOnStartup = null, bool? runAsAdministrator = null, bool? isServerInstallation = null, int? backupSoftwareBeforeUpdateCount = null, string backupFolderName = null, bool? betaOnStartup = null, bool? masterOnStartup = null, string pat = null, string buildBranchName = null)
		{
			if (updateAllOnStartup.HasValue)
			{
				LicenseSetting.My.UpdateAllOnStartup = updateAllOnStartup.Value;
			}
			if (runAsAdministrator.HasValue)
			{
				LicenseSetting.My.RunAsAdministrator = runAsAdministrator.Value;
			}
			if (isServerInstallation.HasValue)
			{
				LicenseSetting.My.IsServerInstallation = isServerInstallation.Value;
			}
			if (backupSoftwareBeforeUpdateCount.HasValue)
			{
				// The count doubles as the on/off switch: 3 turns backups on with count 3, while 0
				// or -2 turns them off.
				LicenseSetting.My.BackupSoftwareBeforeUpdate = backupSoftwareBeforeUpdateCount.Value > 0;
				LicenseSetting.My.BackupSoftwareBeforeUpdateCount = backupSoftwareBeforeUpdateCount.Value;
			}
			if (backupFolderName != null)
			{
				LicenseSetting.My.BackupFolderName = backupFolderName;
			}
			if (betaOnStartup.HasValue)
			{
				LicenseSetting.My.BetaOnStartup = betaOnStartup.Value;
			}
			if (masterOnStartup.HasValue)
			{
				LicenseSetting.My.MasterOnStartup = masterOnStartup.Value;
			}
			if (pat != null)
			{
				LicenseSetting.My.Pat = pat;
			}
			if (buildBranchName != null)
			{
				LicenseSetting.My.BuildBranchName = buildBranchName;
			}
			LicenseSetting.Save();
		}

		public static bool GetUpdateAllOnStartup()
		{
			return LicenseSetting.My.UpdateAllOnStartup;
        }

        public static bool GetRunAsAdministrator()
		{
			return LicenseSetting.My.RunAsAdministrator;
		}

		public static bool? GetIsServerInstallation()
		{
			return LicenseSetting.My.IsServerInstallation;
		}

		public static int GetBackupSoftwareBeforeUpdateCount()
		{
			// With backups off the result is 0 whatever count is stored. With backups on and a
			// stored count of 0, 5 is returned.
			if (!LicenseSetting.My.BackupSoftwareBeforeUpdate)
			{
				return 0;
			}
			if (LicenseSetting.My.BackupSoftwareBeforeUpdateCount == 0)
			{
				return 5;
			}
			return LicenseSetting.My.BackupSoftwareBeforeUpdateCount;
        }

        public static string GetBackupFolderName()
		{
			return LicenseSetting.My.BackupFolderName;
		}

		public static bool GetBetaOnStartup()
		{
			return LicenseSetting.My.BetaOnStartup;
		}

		public static bool GetMasterOnStartup()
		{
			return LicenseSetting.My.MasterOnStartup;
		}

		public static string GetPat()
		{
			return LicenseSetting.My.Pat;
		}

		public static string GetBuildBranchName()
		{
			return LicenseSetting.My.BuildBranchName;
		}

		/// <summary>
		/// Upserts the entry keyed by site name and product code, compared case-sensitively, so one
		/// record exists per pair. A repeat call only replaces InstalledAtSiteName.
		/// </summary>
		public static void SetSiteApplicationInstalledInOtherSite(string siteName, string productCode, string otherSiteName)
		{
			if (LicenseSetting.My.ProductDependencyOtherLocations == null)
			{
				LicenseSetting.My.ProductDependencyOtherLocations = new List<ProductDependencyOtherLocation>();
			}
			ProductDependencyOtherLocation productDependencyOtherLocation = (
				from x in LicenseSetting.My.ProductDependencyOtherLocations
				where x.SiteName == siteName && x.ProductCode == productCode
				select x).SingleOrDefault();
			if (productDependencyOtherLocation == null)
			{
				productDependencyOtherLocation = new ProductDependencyOtherLocation()
				{
					SiteName = siteName,
					ProductCode = productCode
				};
				LicenseSetting.My.ProductDependencyOtherLocations.Add(productDependencyOtherLocation);
			}
			productDependencyOtherLocation.InstalledAtSiteName = otherSiteName;
			LicenseSetting.Save();
		}

		public static string GetSiteApplicationInstalledInOtherSite(string siteName, string productCode)
		{
			List<ProductDependencyOtherLocation> productDependencyOtherLocations = LicenseSetting.My.ProductDependencyOtherLocations;
			if (productDependencyOtherLocations == null)
			{
				return null;
			}
			// Returns null when no list exists or no entry matches the pair.
			return (
				from x in productDependencyOtherLocations
				where x.SiteName == siteName && x.ProductCode == productCode
				select x).SingleOrDefault()?.InstalledAtSiteName;
		}
	}
}
