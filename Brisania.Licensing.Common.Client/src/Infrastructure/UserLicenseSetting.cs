/*
 * Keeps one settings instance per user, loaded on first read from a file under the user's
 * application data folder and written back by Save. Loading and saving go through the same lock.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Brisania.Licensing.Common.Client.Helpers;
using Brisania.Licensing.Common.Utils;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	/// <summary>
	/// The contract name and namespace must match the XML already in the file, or Deserialize
	/// cannot read it.
	/// </summary>
	[DataContract(Name="UserSetting", Namespace="http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure")]
	public class UserLicenseSetting : LicenseSettingBase
	{
		private static readonly string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrisaNia", "brisania.user.config");

		private static readonly object LockObject = new object();

		private static UserLicenseSetting _my;

		internal static UserLicenseSetting My
		{
			get
			{
				lock (UserLicenseSetting.LockObject)
				{
					if (UserLicenseSetting._my == null)
					{
						UserLicenseSetting._my = LicenseSettingHelper.Initialize<UserLicenseSetting>(UserLicenseSetting.ConfigPath);
					}
				}
				return UserLicenseSetting._my;
			}
		}

		/// <summary>
		/// Writes the instance that My loaded, so My must be read before Save.
		/// </summary>
		internal static void Save()
		{
			lock (UserLicenseSetting.LockObject)
			{
				LicenseSerialization.Serialize<UserLicenseSetting>(UserLicenseSetting.ConfigPath, UserLicenseSetting._my);
			}
		}
	}
}
