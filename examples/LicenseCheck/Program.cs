// Example: what a BrisaNia program does with the licensing library: initialize its product, then ask the licence status of a module.
// Usage: LicenseCheck.exe [productCode] [moduleCode]; the licence server's address comes from App.config.
using System;
using Brisania.Licensing.Common.Client;

namespace LicenseCheck
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string productCode = args.Length > 0 ? args[0] : "BrisaNiaExample";
			string moduleCode = args.Length > 1 ? args[1] : Licensing.GeneralAccessCode;

			Run("InitializeProduct(" + productCode + ")", () => Licensing.InitializeProduct(productCode));
			Run("GetLicenseStatus(" + moduleCode + ")", () => Licensing.GetLicenseStatus(moduleCode));
			Run("GetModuleIsAuthorized(" + moduleCode + ")", () => Licensing.GetModuleIsAuthorized(moduleCode));
		}

		private static void Run(string call, Func<object> action)
		{
			try
			{
				Console.WriteLine(call + ": " + action());
			}
			catch (Exception ex)
			{
				Console.WriteLine(call + " failed: " + ex.GetType().Name + ": " + ex.Message);
			}
		}
	}
}
