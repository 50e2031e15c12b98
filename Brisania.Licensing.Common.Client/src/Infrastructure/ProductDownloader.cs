using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Brisania.Licensing.Common.Client.Entities;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.LicenseServerClient;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer;
using ProductVersionContent = Brisania.Licensing.LicenseServerClient.LicenseServerFileTransfer.ProductVersionContent;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
	public class ProductDownloader
	{
		private static readonly ConcurrentActionThrottler ActionThrottler = new ConcurrentActionThrottler(3);

		private readonly bool _throttle;

		public string CurrentProductCode { get; private set; }

		public string CurrentVersion { get; set; }

		public event EventHandler<ProductDownloader.DownloadingVersionEventArgs> DownloadingVersion;

		public ProductDownloader(bool throttle = true)
		{
			this._throttle = throttle;
		}

		private bool Version1IsGreaterThanVersion2(string version1, string version2)
		{
			if (version1 == null || version2 == null)
			{
				return false;
			}
			int[] parts1 = version1.Split(new char[] { '.' }).Select<string, int>(new Func<string, int>(int.Parse)).ToArray<int>();
			int[] parts2 = version2.Split(new char[] { '.' }).Select<string, int>(new Func<string, int>(int.Parse)).ToArray<int>();
			for (int i = 0; i < parts1.Length; i++)
			{
				int part2 = (i < parts2.Length ? parts2[i] : 0);
				if (parts1[i] > part2)
				{
					return true;
				}
				if (parts1[i] < part2)
				{
					return false;
				}
			}
			return false;
		}

		public DownloadStatus DownloadProductVersion(string productCode, string parentProductCode, bool beta, string path, bool isNewInstallation, string currentVersion, ProductVersionInfo productVersion, bool forceDownload = false, bool ignoreNewerVersionAlreadyInstalled = false)
		{
			string str = MachineKey.Get();
			this.CurrentProductCode = productCode;
			using (AuthenticatedClientServiceClient authenticatedClientServiceClient = AuthenticatedClientServiceClient.Default.Invoke())
			{
				if (productVersion == null)
				{
					ServerResultOfProductVersionVpaD5_SVz serverResultOfProductVersionVpaD5SVz = authenticatedClientServiceClient.GetLatestProductVersionByParameters(new GetLatestProductVersionParameters()
					{
						Serial = str,
						ProductCode = productCode,
						Beta = beta,
						ParentProductCode = parentProductCode
					}).ThrowPossibleException<ServerResultOfProductVersionVpaD5_SVz>();
					if (serverResultOfProductVersionVpaD5SVz.Result == null)
					{
						return DownloadStatus.VersionNotFound;
					}
					productVersion = new ProductVersionInfo(serverResultOfProductVersionVpaD5SVz.Result);
					beta = serverResultOfProductVersionVpaD5SVz.Result.Beta;
					Log.Debug("Update found - version: {0}, beta: {1}", new object[] { productVersion, beta });
				}
				string str1 = productVersion.ToString();
				if (!forceDownload && str1 == currentVersion)
				{
					return DownloadStatus.NoNewVersionAvailable;
				}
				if (!ignoreNewerVersionAlreadyInstalled && currentVersion != null && str1 != null && this.Version1IsGreaterThanVersion2(currentVersion, str1))
				{
					return DownloadStatus.NewerVersionAlreadyInstalled;
				}
				this.CurrentVersion = str1;
			}
			if (this._throttle)
			{
				ThrottledAction throttledAction = ProductDownloader.ActionThrottler.Execute(() => ProductDownloader.DownloadPatch(productCode, productVersion, beta, path, delegate(double progress)
				{
					EventHandler<ProductDownloader.DownloadingVersionEventArgs> downloadingVersion = this.DownloadingVersion;
					if (downloadingVersion != null)
					{
						downloadingVersion(this, new ProductDownloader.DownloadingVersionEventArgs(new double?(progress)));
					}
				}));
				if (throttledAction.State == ThrottledActionState.Queued)
				{
					EventHandler<ProductDownloader.DownloadingVersionEventArgs> eventHandler = this.DownloadingVersion;
					if (eventHandler != null)
					{
						eventHandler(this, new ProductDownloader.DownloadingVersionEventArgs(null));
					}
				}
				else if (throttledAction.State == ThrottledActionState.Executing)
				{
					EventHandler<ProductDownloader.DownloadingVersionEventArgs> eventHandler1 = this.DownloadingVersion;
					if (eventHandler1 != null)
					{
						eventHandler1(this, new ProductDownloader.DownloadingVersionEventArgs(new double?(-1)));
					}
				}
				while (!throttledAction.IsExecuted)
				{
					Thread.Sleep(500);
				}
				if (throttledAction.Exception != null)
				{
					throw throttledAction.Exception;
				}
			}
			else
			{
				ProductDownloader.DownloadPatch(productCode, productVersion, beta, path, delegate(double progress)
				{
					EventHandler<ProductDownloader.DownloadingVersionEventArgs> downloadingVersion = this.DownloadingVersion;
					if (downloadingVersion != null)
					{
						downloadingVersion(this, new ProductDownloader.DownloadingVersionEventArgs(new double?(progress)));
					}
				});
			}
			return DownloadStatus.NewVersionDownloaded;
		}

		private static void DownloadPatch(string productCode, ProductVersionInfo productVersion, bool beta, string destinationPath, Action<double> progressChanged)
		{
			try
			{
				using (AuthenticatedFileTransferServiceClient authenticatedFileTransferServiceClient = AuthenticatedFileTransferServiceClient.Default.Invoke())
				{
					DownloadProductVersionRequest downloadProductVersionRequest = new DownloadProductVersionRequest()
					{
						Serial = MachineKey.Get(),
						ProductCode = productCode,
						Major = productVersion.Major,
						Minor = productVersion.Minor,
						Build = productVersion.Build,
						Revision = productVersion.Revision,
						Beta = beta
					};
					Log.Debug("Downloading update - version: {0}, beta: {1}, url: {2}", new object[] { productVersion, beta, authenticatedFileTransferServiceClient.Endpoint.Address.Uri });
					ProductVersionContent productVersionContent = authenticatedFileTransferServiceClient.DownloadProductVersion(downloadProductVersionRequest);
					using (productVersionContent.FileByteStream)
					{
						ProductDownloader.WriteStreamToFile(productVersionContent.FileByteStream, productVersionContent.Length, destinationPath, progressChanged);
					}
				}
			}
			catch (CommunicationException)
			{
				using (AuthenticatedClientServiceClient authenticatedClientServiceClient = AuthenticatedClientServiceClient.Default.Invoke())
				{
					File.WriteAllBytes(destinationPath, authenticatedClientServiceClient.GetProductVersion(productCode, productVersion.Major, productVersion.Minor, productVersion.Build, productVersion.Revision, beta).ThrowPossibleException<ServerResultOfbase64Binary>().Result);
				}
			}
		}

		private static void WriteStreamToFile(Stream byteStream, long length, string path, Action<double> progressChanged = null)
		{
			using (FileStream fileStream = File.Create(path))
			{
				int num = 0;
				long num1 = (long)0;
				byte[] numArray = new byte[10000];
				do
				{
					num = byteStream.Read(numArray, 0, (int)numArray.Length);
					fileStream.Write(numArray, 0, num);
					num1 += (long)num;
					double num2 = (double)num1 / (double)length;
					if (progressChanged != null)
					{
						progressChanged(num2);
					}
				}
				while (num > 0);
			}
		}

		public class DownloadingVersionEventArgs : EventArgs
		{
			public double? Progress { get; }

			public DownloadingVersionEventArgs(double? progress = null)
			{
				this.Progress = progress;
			}
		}
	}
}
