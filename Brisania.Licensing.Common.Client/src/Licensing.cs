/*
 * Reads, verifies and refreshes the machine's license for one current product, and answers module
 * authorization queries from a cached map. InitializeProductAsync records the product code.
 * ReadLicenseAsync then either downloads a license through UpdateLicenseAsync or builds the
 * module-to-expiry map from the stored license, whose RSA signature is rechecked on every read.
 * GetModuleIsAuthorized, GetModuleIsValidUntil and GetLicenseStatus all read that shared map, so
 * before a product is initialized they report no license. The class also reports installations to
 * the license server, caches product info per code, and launches the updater executable with
 * command-line switches.
 */
using Brisania.Licensing.LicenseServerClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BrisaNia_Infrastructure.Advanced;
using LicenseServer = Brisania.Licensing.LicenseServerClient.LicenseServer;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Models;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.Common.Utils.Exceptions;
using Brisania.Licensing.Common.Client.Entities;

namespace Brisania.Licensing.Common.Client
{
	public static class Licensing
	{
		/// <summary>
		/// Server product info kept per product code for the lifetime of the process.
		/// </summary>
		private static readonly ConcurrentDictionary<string, LicenseServer.ProductInfo> ProductInfoCache = new ConcurrentDictionary<string, LicenseServer.ProductInfo>();

		/// <summary>
		/// Set by InitializeProductAsync. While it is null or empty, ReadLicenseAsync returns
		/// DidNothing without touching the module map.
		/// </summary>
		static string _currentProductCode;
		public const string GeneralAccessCode = "Algemeen";

		public static string GetProductGeneralAccessCode(string productCode)
		{
			// Example: product code "P" gives "Algemeen_P", the key under which GetLicensedModules
			// stores the product-level expiry.
			return GeneralAccessCode + "_" + productCode;
		}
		public static ReadLicenseResult InitializeProduct(string productCode)
		{
			// Runs the async path on the thread pool and blocks for the result, so the awaits
			// inside do not resume on the caller's synchronization context.
			return Task.Run(() => InitializeProductAsync(productCode)).GetAwaiter().GetResult();
		}
		public static async Task<ReadLicenseResult> InitializeProductAsync(string productCode)
		{
			_currentProductCode = productCode;
			// A download is forced only when no per-user license is stored; otherwise the local
			// copy is read first.
			ReadLicenseResult state = await ReadLicenseAsync(UserLicenseSetting.My.License == null);
			if (state == ReadLicenseResult.ReadLocalLicense)
			{
				// After a local read, the server is queried on a background thread, and the local
				// result is returned without waiting for it.
				UpdateLicenseSilentlyInTheBackground();
			}
			return state;
		}

		private static void UpdateLicenseSilentlyInTheBackground()
		{
			Async.Run(() =>
							{
								UpdateLicenseAsync(null).GetAwaiter().GetResult();
								return;
							},
						 (s, e) =>
						 {
						 });
		}
		public static ReadLicenseResult ReadLicense(bool forceUpdate, bool alreadyUpdated = false)
		{
			return Task.Run(() => ReadLicenseAsync(forceUpdate, alreadyUpdated)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// When forceUpdate is set, the method goes straight to the server. Otherwise it rebuilds
		/// the map from the stored license, and an empty result triggers one download.
		/// UpdateLicenseAsync calls back here with alreadyUpdated true, which stops a second
		/// download.
		/// </summary>
		public static async Task<ReadLicenseResult> ReadLicenseAsync(bool forceUpdate, bool alreadyUpdated = false)
		{
			if (forceUpdate)
			{
				return await UpdateLicenseAsync(null);
			}
			if (string.IsNullOrEmpty(_currentProductCode))
			{
				return ReadLicenseResult.DidNothing;
			}
			// GetClientLicense throws MissingLicenseException or InvalidLicenseException when no
			// verifiable license is stored, and the exception reaches the caller.
			_licensedModules = GetLicensedModules(_currentProductCode);
			if (_licensedModules == null || !_licensedModules.Any())
			{
				if (!alreadyUpdated)
				{
					return await UpdateLicenseAsync(null);
				}
			}
			return ReadLicenseResult.ReadLocalLicense;
		}

		/// <summary>
		/// Maps module code to expiry for the current product. It is null until the first
		/// successful read and is shared by all authorization queries.
		/// </summary>
		private static Dictionary<string, DateTime> _licensedModules;

		/// <summary>
		/// Product rows become "Algemeen_&lt;code&gt;" keys and module rows keep their own codes. A
		/// repeated key replaces the earlier entry, so the last row wins and modules override
		/// products on a collision. Example: two product rows for "P" with different dates leave
		/// only the second date.
		/// </summary>
		public static Dictionary<string, DateTime> GetLicensedModules(string productCode)
		{
			var licenses = new Dictionary<string, DateTime>();
			var clientLicense = GetClientLicense();
			if (clientLicense.Products != null)
			{
				foreach (var p in clientLicense.Products.Where(x => x.ProductCode == productCode))
				{
					//Make product-specific general module code
					string moduleCode = GetProductGeneralAccessCode(p.ProductCode);

					if (licenses.ContainsKey(moduleCode))
					{
						licenses.Remove(moduleCode);
					}
					licenses.Add(moduleCode, p.ValidUntil);
				}
			}
			if (clientLicense.Modules != null)
			{
				foreach (var m in clientLicense.Modules.Where(x => x.ProductCode == productCode))
				{
					if (licenses.ContainsKey(m.ModuleCode))
					{
						licenses.Remove(m.ModuleCode);
					}
					licenses.Add(m.ModuleCode, m.ValidUntil);
				}
			}
			return licenses;
		}

		public static bool GetModuleIsAuthorized(string moduleCode)
		{
			if (_licensedModules == null)
			{
				return false;
			}

			// Only the date part is compared, so a module valid until today stays authorized for
			// the whole day.
			bool r = (_licensedModules.ContainsKey(moduleCode) && _licensedModules[moduleCode].Date >= DateTime.Today);
			//default attempt to get product-specific general module
			if (!r && moduleCode == GeneralAccessCode)
			{
				return GetModuleIsAuthorized(GetProductGeneralAccessCode(_currentProductCode));
			}
			return r;
		}

		public static DateTime? GetModuleIsValidUntil(string moduleCode)
		{
			if (moduleCode == null)
			{
				throw new NullReferenceException("moduleCode");
			}
			if (_licensedModules == null)
			{
				return null;
			}
			DateTime? r = _licensedModules.ContainsKey(moduleCode)
				? (DateTime?)_licensedModules[moduleCode]
				: null;

			//default attempt to get product-specific general module
			if (r == null && moduleCode == GeneralAccessCode)
			{
				return GetModuleIsValidUntil(GetProductGeneralAccessCode(_currentProductCode));
			}
			return r;
		}

		public static Dictionary<string, DateTime> GetLicensedModules()
		{
			return _licensedModules;
		}
		public static LicenseStatus GetLicenseStatus(string moduleName)
		{
			// Blocks on the async status directly on the calling thread, unlike the Task.Run
			// wrappers above.
			return GetLicenseStatusAsync(moduleName).GetAwaiter().GetResult();
		}

		public static async Task<LicenseStatus> GetLicenseStatusAsync(string moduleName)
		{
			return await GetLicenseStatus(moduleName, true);
		}

		/// <summary>
		/// canUpdate allows one forced server refresh, followed by a single re-evaluation with
		/// canUpdate false, so each call downloads at most once. Example: a module expiring in
		/// three days triggers a refresh, and if the new expiry is still within five days the
		/// result is ExpireSoon.
		/// </summary>
		private static async Task<LicenseStatus> GetLicenseStatus(string moduleName, bool canUpdate)
		{
			if (moduleName == null)
			{
				throw new NullReferenceException("moduleName");
			}
			var expirationDate = GetModuleIsValidUntil(moduleName);
			if (expirationDate == null)
			{
				if (canUpdate)// allow update for invalid/empty license
				{
					await ReadLicenseAsync(true);
					return await GetLicenseStatus(moduleName, false);
				}
				return LicenseStatus.Invalid;
			}

			if (expirationDate.Value.Date < DateTime.Now.Date)
			{
				if (canUpdate)// allow update for expired license
				{
					await ReadLicenseAsync(true);
					return await GetLicenseStatus(moduleName, false);
				}
				return LicenseStatus.Expired;
			}

			// Compares the full value against midnight of today plus five days. An expiry at
			// midnight five days out is ExpireSoon, and one six days out is Valid.
			if (expirationDate.Value <= DateTime.Now.Date.AddDays(5))
			{
				if (canUpdate) // allow update for expire soon license
				{
					await ReadLicenseAsync(true);
					return await GetLicenseStatus(moduleName, false);
				}
				return LicenseStatus.ExpireSoon;
			}
			return LicenseStatus.Valid;
		}

		/// <summary>
		/// Identifies the machine by key, name and user and fetches a license, optionally with an
		/// activation code. It throws on a server error or a bad signature, then saves the license.
		/// Finally it rebuilds the module map from the stored settings with alreadyUpdated true, so
		/// no second download follows.
		/// </summary>
		public static async Task<ReadLicenseResult> UpdateLicenseAsync(string activationCode = null)
		{
			string machineKey = MachineKey.Get();
			string machineName = Environment.MachineName;
			string username = global::Brisania.Licensing.Common.Utils.Environment2.FullUsername;

			using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
			{
				var license = await client.GetLicenseByParametersAsync(new LicenseServer.GetLicenseParameters
				{
					Serial = machineKey,
					MachineName = machineName,
					Username = username,
					ActivationCode = activationCode
				});

				// A server-side failure surfaces as an exception here, before the signature check.
				license.ThrowPossibleException();
				if (!VerifyLicense(license))
				{
					throw new InvalidLicenseException();
				}
				// The license is saved only after verification succeeds, so a response with a bad
				// signature is never stored.
				LicenseSetting.SaveLicense(license);
			}
			await ReadLicenseAsync(false, true);
			return ReadLicenseResult.ReceivedUpdatedLicense;
		}
		private static LicenseServer.AccountInstallation ConvertToAccountInstallation(Installation installation)
		{
			var productVersion = new ProductVersionInfo(installation.Version ?? "0.0.0.0");
			return new LicenseServer.AccountInstallation
			{
				InstallationCode = installation.Id,
				ProductCode = installation.ProductCode,
				InstallationDescription = installation.Description ?? installation.ProductDescription ?? installation.ProductCode,
				InstallationUpdatedAt = installation.UpdatedAt,
				Major = productVersion.Major,
				Minor = productVersion.Minor,
				Build = productVersion.Build,
				Revision = productVersion.Revision,
				Beta = installation.Beta
			};
		}

		public static void UpdateInstallations()
		{
			string machineKey = MachineKey.Get();
			using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
			{
				// Sends the whole list of locally recorded installations in a single call.
				client.SetInstallations(machineKey, LicenseSetting.GetInstallations().Select(ConvertToAccountInstallation).ToArray()).ThrowPossibleException();
			}
		}

		public static void UpdateInstallation(Installation installation)
		{
			string machineKey = MachineKey.Get();
			using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
			{
				client.UpdateInstallation(machineKey, ConvertToAccountInstallation(installation)).ThrowPossibleException();
			}
		}

		public static void RemoveInstallation(string installationId)
		{
			string machineKey = MachineKey.Get();
			using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
			{
				client.RemoveInstallation(machineKey, installationId).ThrowPossibleException();
			}
		}

		public static LicenseServer.manager_product[] GetNonLicensedProducts()
		{
			using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
			{
				var result = client.GetNonLicensedProducts();
				result.ThrowPossibleException();
				return result.Result;
			}
		}

		public static LicenseServer.ProductInfo GetProduct(string productCode)
		{
			// A value is stored only when the factory returns. If it throws, the key stays absent
			// and the next call asks the server again.
			return ProductInfoCache.GetOrAdd(productCode, key =>
			{
				using (AuthenticatedClientServiceClient client = AuthenticatedClientServiceClient.Default())
				{
					var result = client.GetProductInfo(key);
					result.ThrowPossibleException();
					return result.Result;
				}
			});
		}
		/// <summary>
		/// "/update" (with an optional product and "/forceupdate") takes priority over
		/// "/updatelicense"; with neither, no process starts and null is returned. Example:
		/// updateSoftware with "P" and restartAfterUpdateSelf false gives "/update P
		/// /norestartselfafterupdate".
		/// </summary>
		public static Process StartUpdaterProcess(bool updateSoftware = false, bool updateLicenseOnly = false, string updateProductCode = null,
			bool restartAfterUpdateSelf = true, bool startCurrentlyExecutingExecutableAfterUpdate = false, bool forceUpdate = false)
		{
			string argument = null;
			if (updateSoftware)
			{
				argument = "/update";
				if (!string.IsNullOrEmpty(updateProductCode))
				{
					argument += " " + updateProductCode;
				}
				if (forceUpdate)
				{
					argument += " /forceupdate";
				}
			}
			else if (updateLicenseOnly)
			{
				argument = "/updatelicense";
			}
			if (argument == null)
			{
				return null;
			}
			if (!restartAfterUpdateSelf)
			{
				argument += " /norestartselfafterupdate";
			}
			if (startCurrentlyExecutingExecutableAfterUpdate)
			{
				// The path is quoted so that spaces in it stay within one argument.
				argument += " /executeafterupdate \"" + Assembly.GetEntryAssembly().Location + "\"";
			}
			// Single throws unless the Updater folder holds exactly one top-level exe file.
			string exePath = Directory.GetFiles(Path.Combine(DefaultDirectories.GetRoot(), "Updater"), "*.exe", SearchOption.TopDirectoryOnly).Single();
			// Standard output is redirected, so the caller can read it from the returned process.
			var p = new Process
			{
				StartInfo = new ProcessStartInfo(exePath, argument)
				{
					UseShellExecute = false,
					RedirectStandardOutput = true
				}
			};
			p.Start();
			return p;
		}

		/// <summary>
		/// Rebuilds the signed payload in a fixed order: products by code, modules by product and
		/// then module code. It serializes the payload, takes the ASCII bytes and checks the SHA1
		/// RSA signature with the public key sent alongside. The bytes must match the form that was
		/// signed, so changing the fields, ordering or encoding makes verification fail.
		/// </summary>
		private static bool VerifyLicense(LicenseServerClient.LicenseServer.License license)
		{
			var plainLicense = new ClientLicense
			{
				Serial = license.Result.Serial,
				Products = license.Result.Products?.OrderBy(x => x.ProductCode).Select(x => new LicenseProduct
				{
					ValidUntil = x.ValidUntil,
					ProductCode = x.ProductCode
				}).ToList(),
				Modules = license.Result.Modules?.OrderBy(x => x.ProductCode).ThenBy(x => x.ModuleCode).Select(x => new LicenseModule
				{
					ValidUntil = x.ValidUntil,
					ProductCode = x.ProductCode,
					ModuleCode = x.ModuleCode
				}).ToList()
			};
			String serializedLicense = LicenseSerialization.SerializeToString(plainLicense);
			byte[] licenseData = new ASCIIEncoding().GetBytes(serializedLicense);

			var crypto = new RSACryptoServiceProvider();
			crypto.ImportParameters(license.PublicParameters);
			return crypto.VerifyData(licenseData, new SHA1CryptoServiceProvider(), license.Signature);
		}

		private static LicenseServer.ClientLicense GetClientLicense()
		{
			// A per-user license takes precedence over the machine-wide one.
			var license = UserLicenseSetting.My.License ?? LicenseSetting.My.License;
			if (license?.Result == null)
			{
				throw new MissingLicenseException();
			}
			// The signature is checked on every read, not only when the license is downloaded.
			if (VerifyLicense(license))
			{
				return license.Result;
			}
			throw new InvalidLicenseException();
		}

		public static string GetRootDirectory()
		{
			return DefaultDirectories.GetRoot();
		}
	}
}
