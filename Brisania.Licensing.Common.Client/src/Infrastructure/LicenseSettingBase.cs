/*
 * Holds the License shared by LicenseSetting and UserLicenseSetting and turns it into plain
 * product and module arrays, which GetHasActiveLicense checks for a current expiry date. The
 * KnownType attributes let both subclasses be read and written under the shared Setting contract
 * name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using License = Brisania.Licensing.LicenseServerClient.LicenseServer.License;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	[DataContract(Name="Setting", Namespace="http://schemas.datacontract.org/2004/07/BrisaNia_License.Infrastructure")]
	[KnownType(typeof(LicenseSetting))]
	[KnownType(typeof(UserLicenseSetting))]
	public abstract class LicenseSettingBase : ILicenseSetting
	{
		[Browsable(false)]
		[DataMember]
		public License License { get; set; }

		public LicenseProduct[] GetLicenseProductsAsArray()
		{
			License license = this.License;
			if (license == null)
			{
				return null;
			}
			// A null license, result or array makes the method return null rather than an empty
			// array, which the ?? fallbacks in LicenseSetting depend on.
			ClientLicense result = ((ServerResultOfClientLicense3OjL8DDZ)license).Result;
			if (result == null)
			{
				return null;
			}
			LicenseProduct[] products = result.Products;
			if (products == null)
			{
				return null;
			}
			// Builds new LicenseProduct objects, so callers who edit them leave the stored license
			// untouched.
			return (from x in products
			select new LicenseProduct()
			{
				ProductCode = x.ProductCode,
				Product = x.Product,
				ValidUntil = x.ValidUntil
			}).ToArray<LicenseProduct>();
		}

		public LicenseModule[] GetLicenseModulesAsArray()
		{
			License license = this.License;
			if (license == null)
			{
				return null;
			}
			ClientLicense result = ((ServerResultOfClientLicense3OjL8DDZ)license).Result;
			if (result == null)
			{
				return null;
			}
			LicenseModule[] modules = result.Modules;
			if (modules == null)
			{
				return null;
			}
			return (from x in modules
			select new LicenseModule()
			{
				ProductCode = x.ProductCode,
				Product = x.ProductCode,
				ModuleCode = x.ModuleCode,
				Module = x.Module,
				ValidUntil = x.ValidUntil
			}).ToArray<LicenseModule>();
		}

		public bool GetHasActiveLicense()
		{
			LicenseProduct[] licenseProductsAsArray = this.GetLicenseProductsAsArray();
			LicenseModule[] licenseModulesAsArray = this.GetLicenseModulesAsArray();
			// Compares dates only. A product whose ValidUntil is today at 08:00 counts as active
			// for the whole day; one that ended yesterday at 23:59 does not.
			if ((licenseProductsAsArray == null ? false : licenseProductsAsArray.Any<LicenseProduct>((LicenseProduct x) => x.ValidUntil.Date >= DateTime.Today)) || (licenseModulesAsArray == null ? false : licenseModulesAsArray.Any<LicenseModule>((LicenseModule x) => x.ValidUntil.Date >= DateTime.Today)))
			{
				return true;
			}
			return false;
		}
	}
}
