/*
 * Handles the updater's own version and self-update. UpdateClientUpdater asks the downloader for a
 * newer build of this product into a temp folder and extracts it. It then starts the extracted
 * executable with the UpdateSelf key followed by the current arguments and returns that process
 * id; null means no new process was started. Whether beta builds count comes from the Beta app
 * setting.
 */
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Utils;
using GalbeLia.Controls.Product;
using GalbeLia.Constants;
using BrisaNia_Infrastructure;
using BrisaNia_Infrastructure.Serialization;
using BrisaNia_InfrastructureWPF.Windows;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using File = System.IO.File;
using Brisania.Licensing.Common.Client.Entities;
using System.Linq;

namespace GalbeLia
{
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// Reads the file version of the assembly holding this code; UpdateClientUpdater passes it
        /// to the downloader as the current version.
        /// </summary>
        public static string GetFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(new FileInfo(Assembly.GetExecutingAssembly().Location).FullName).FileVersion;
        }
        public static int? UpdateClientUpdater()
        {
            // Self-update is skipped when the run only updates the license or the NoUpdateSelf key
            // is given.
            if (MainArgs.HasKey(MainArgKey.UpdateLicense) || MainArgs.HasKey(MainArgKey.NoUpdateSelf))
            {
                Log.Debug("Not updating self");
                return null;
            }

            var currentProcess = new FileInfo(Assembly.GetExecutingAssembly().Location);

            var currentVersion = GetFileVersion();
            // The extract folder and the zip sit side by side in this product's temp directory,
            // for example ClientUpdater and ClientUpdater.zip.
            var updatePath = Path.Combine(DefaultDirectories.GetTemp(ProductCode), ProductCode);
            var updateZipPath = updatePath + ".zip";

            // Deleting and recreating the folder gives every extraction an empty target, since
            // ExtractToDirectory fails on an existing file.
            if (Directory.Exists(updatePath))
            {
                Directory2.DeleteDirectory(updatePath);
            }
            Directory.CreateDirectory(updatePath);

            var productDownloader = new Brisania.Licensing.Common.Client.Infrastructure.ProductDownloader(false);
            var beta = GetBeta();
            var result = productDownloader.DownloadProductVersion(ProductCode, null, beta, updateZipPath, false, currentVersion, null, false, true);
            Log.Debug("Update download result: {0}", result);

            if (result == DownloadStatus.NewVersionDownloaded)
            {
                Log.Debug("Extracting downloaded update");

                ZipFile.ExtractToDirectory(updateZipPath, updatePath, Encoding.UTF8);
                var tempUpdaterProcess = Path.Combine(updatePath, currentProcess.Name);

                // Proceeds only if the archive holds an executable with the same file name as the
                // running one.
                if (File.Exists(tempUpdaterProcess))
                {
                    // Re-quotes the arguments for the new process. Arguments starting with the key
                    // prefix pass through unchanged, and every other value is wrapped in double
                    // quotes, so a path containing spaces stays one argument.
                    var currentArgs = Environment.GetCommandLineArgs().Skip(1)
                        .Select(x =>
                        {
                            var arg = x.Trim('"');
                            if (arg.StartsWith(MainArgs.KeyPrefix.ToString()))
                            {
                                return arg;
                            }
                            return "\"" + arg + "\"";
                        })
                        .ToList();

                    Log.Debug("Starting temp process to update self");
                    var processId = Process.Start(tempUpdaterProcess, MainArgs.KeyPrefix.ToString() + MainArgKey.UpdateSelf + " " + currentArgs.Join(" ")).Id;
                    return processId;
                }
            }

            return null;
        }
        /// <summary>
        /// A missing or empty Beta setting means false. Any other value goes to bool.Parse, so True
        /// or false work and other text throws.
        /// </summary>
        private static bool GetBeta()
        {
            var value = ConfigurationManager.AppSettings["Beta"];

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return bool.Parse(value);
        }
    }
}
