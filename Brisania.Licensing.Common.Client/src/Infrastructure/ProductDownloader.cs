/*
 * Downloads one product version package to a file and reports progress through the
 * DownloadingVersion event. DownloadProductVersion resolves the version, asking the license server
 * for the latest when none is given, and decides whether a download is needed. It then runs
 * DownloadPatch either directly or through a throttler shared by all instances, while the caller
 * waits. DownloadPatch streams the package through the file transfer service; if that
 * communication fails, it fetches the whole package in one call instead.
 */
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
		/// <summary>
		/// Static, so downloads from every ProductDownloader instance go through the same
		/// throttler.
		/// </summary>
		private static readonly ConcurrentActionThrottler ActionThrottler = new ConcurrentActionThrottler(3);

		private readonly bool _throttle;

		public string CurrentProductCode { get; private set; }

		public string CurrentVersion { get; set; }

		public event EventHandler<ProductDownloader.DownloadingVersionEventArgs> DownloadingVersion;

		public ProductDownloader(bool throttle = true)
		{
			this._throttle = throttle;
		}

		/// <summary>
		/// Compares dot-separated numeric parts left to right, treating parts missing from version2
		/// as 0. So "1.10" beats "1.9" and "1.2.1" beats "1.2", while equal versions, including
		/// "1.2" against "1.2.0", return false. A non-numeric part makes int.Parse throw
		/// FormatException.
		/// </summary>
		private bool Version1IsGreaterThanVersion2(string version1, string version2)
		{
			if (version1 == null || version2 == null)
			{
				return false;
			}
			int[] parts1 = version1.Split(new char[] { '.' }).Select(int.Parse).ToArray();
			int[] parts2 = version2.Split(new char[] { '.' }).Select(int.Parse).ToArray();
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
			string serial = MachineKey.Get();
			this.CurrentProductCode = productCode;
			using (AuthenticatedClientServiceClient authenticatedClientServiceClient = AuthenticatedClientServiceClient.Default())
			{
				if (productVersion == null)
				{
					ServerResultOfProductVersionVpaD5_SVz latestVersion = authenticatedClientServiceClient.GetLatestProductVersionByParameters(new GetLatestProductVersionParameters()
					{
						Serial = serial,
						ProductCode = productCode,
						Beta = beta,
						ParentProductCode = parentProductCode
					}).ThrowPossibleException();
					if (latestVersion.Result == null)
					{
						return DownloadStatus.VersionNotFound;
					}
					productVersion = new ProductVersionInfo(latestVersion.Result);
					// The server's Beta flag replaces the caller's, so the download below requests
					// the same flag the server reported for this version.
					beta = latestVersion.Result.Beta;
					Log.Debug("Update found - version: {0}, beta: {1}", productVersion, beta);
				}
				string version = productVersion.ToString();
				// forceDownload bypasses only this equal-version check. A newer installed version
				// still stops the download unless ignoreNewerVersionAlreadyInstalled is set.
				if (!forceDownload && version == currentVersion)
				{
					return DownloadStatus.NoNewVersionAvailable;
				}
				if (!ignoreNewerVersionAlreadyInstalled && currentVersion != null && version != null && this.Version1IsGreaterThanVersion2(currentVersion, version))
				{
					return DownloadStatus.NewerVersionAlreadyInstalled;
				}
				// The service client is disposed when this block ends, before the download starts.
				// CurrentVersion is set only when a download will happen.
				this.CurrentVersion = version;
			}
			if (this._throttle)
			{
				ThrottledAction throttledAction = ProductDownloader.ActionThrottler.Execute(() => ProductDownloader.DownloadPatch(productCode, productVersion, beta, path, delegate(double progress)
				{
					this.DownloadingVersion?.Invoke(this, new ProductDownloader.DownloadingVersionEventArgs(progress));
				}));
				// Tells listeners how the action started: Progress is null while it is queued and
				// -1 when it is already executing. Later events carry the fraction downloaded.
				if (throttledAction.State == ThrottledActionState.Queued)
				{
					this.DownloadingVersion?.Invoke(this, new ProductDownloader.DownloadingVersionEventArgs(null));
				}
				else if (throttledAction.State == ThrottledActionState.Executing)
				{
					this.DownloadingVersion?.Invoke(this, new ProductDownloader.DownloadingVersionEventArgs(-1));
				}
				// Blocks the calling thread, polling every 500 ms, so the method returns only
				// after the download has finished or failed. An exception from the throttled run
				// is rethrown here.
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
				// Without throttling, the download runs on the calling thread and its exceptions
				// propagate directly.
				ProductDownloader.DownloadPatch(productCode, productVersion, beta, path, delegate(double progress)
				{
					this.DownloadingVersion?.Invoke(this, new ProductDownloader.DownloadingVersionEventArgs(progress));
				});
			}
			return DownloadStatus.NewVersionDownloaded;
		}

		private static void DownloadPatch(string productCode, ProductVersionInfo productVersion, bool beta, string destinationPath, Action<double> progressChanged)
		{
			try
			{
				using (AuthenticatedFileTransferServiceClient authenticatedFileTransferServiceClient = AuthenticatedFileTransferServiceClient.Default())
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
					Log.Debug("Downloading update - version: {0}, beta: {1}, url: {2}", productVersion, beta, authenticatedFileTransferServiceClient.Endpoint.Address.Uri);
					ProductVersionContent productVersionContent = authenticatedFileTransferServiceClient.DownloadProductVersion(downloadProductVersionRequest);
					using (productVersionContent.FileByteStream)
					{
						ProductDownloader.WriteStreamToFile(productVersionContent.FileByteStream, productVersionContent.Length, destinationPath, progressChanged);
					}
				}
			}
			catch (CommunicationException)
			{
				// On the fallback path the whole package arrives as one byte array. It is written
				// in a single call that replaces any partial file from the failed stream, and no
				// progress is reported.
				using (AuthenticatedClientServiceClient authenticatedClientServiceClient = AuthenticatedClientServiceClient.Default())
				{
					File.WriteAllBytes(destinationPath, authenticatedClientServiceClient.GetProductVersion(productCode, productVersion.Major, productVersion.Minor, productVersion.Build, productVersion.Revision, beta).ThrowPossibleException().Result);
				}
			}
		}

		private static void WriteStreamToFile(Stream byteStream, long length, string path, Action<double> progressChanged = null)
		{
			using (FileStream fileStream = File.Create(path))
			{
				int bytesRead;
				long totalBytesRead = 0;
				byte[] buffer = new byte[10000];
				do
				{
					bytesRead = byteStream.Read(buffer, 0, buffer.Length);
					fileStream.Write(buffer, 0, bytesRead);
					totalBytesRead += bytesRead;
					// Progress is bytes so far divided by the announced length. With a length of
					// 25000 and full 10000-byte reads, callbacks get 0.4, 0.8, 1.0, then 1.0 again
					// for the final zero-byte read that ends the loop.
					progressChanged?.Invoke((double)totalBytesRead / length);
				}
				while (bytesRead > 0);
			}
		}

		/// <summary>
		/// Progress null means the throttled download is queued, -1 that it has started executing,
		/// and any other value the fraction of bytes received.
		/// </summary>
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
