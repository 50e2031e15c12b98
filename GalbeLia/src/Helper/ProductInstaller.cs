/*
 * Applies patch files to a product installation's folder and keeps rotating zip backups of it. The
 * constructor resolves the installation folder once. BackupInstallation zips it into the backups
 * directory under a name that holds product code, version, installation id and a timestamp, then
 * prunes the oldest backups. GetBackups parses those same names back into display labels.
 * CopyFilesFromPatchDirectory overlays a patch folder onto the installation, writes .template
 * copies for protected config files and asks the user whether to retry files it can't copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using GalbeLia.Controls.Product;
using BrisaNia_InfrastructureWPF.MessageBoxWpf;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;

namespace GalbeLia.Helper
{
    public class ProductInstaller
    {
        /// <summary>
        /// Timestamp part of backup file names; GetBackups parses the last name segment with this
        /// same format, so both have to stay in step.
        /// </summary>
        private const string BACKUP_DATE_FORMAT = "yyyyMMddHHmmss";

        private readonly string _backupsDirectory;

        public Installation Installation { get; private set; }

        public string InstallationFullPath { get; private set; }

        /// <summary>
        /// Only protected files with these extensions get a .template copy when they already exist;
        /// other protected files that exist are left untouched.
        /// </summary>
        private readonly string[] TEMPLATE_VARIANT_FOR_EXTENSIONS = new string[] {".config", ".json", ".yml", ".yaml"};

        public ProductInstaller(Installation installation)
        {
            _backupsDirectory = DefaultDirectories.GetBackup();
            Installation = installation;
            InstallationFullPath = GetInstallationFullPath();
        }

        private void RefreshInstallation()
        {
            Installation = LicenseSetting.GetInstallation(Installation.Id);
        }

        /// <summary>
        /// A Directory that exists is used as given; otherwise it is taken as relative to the
        /// default root. Path.Combine returns a rooted Directory unchanged, so an absolute path
        /// that doesn't exist yet stays absolute. Throws when Directory is empty.
        /// </summary>
        private string GetInstallationFullPath()
        {
            if (string.IsNullOrEmpty(Installation.Directory))
                throw new Exception("Installation directory can't be empty.");
            if (Directory.Exists(Installation.Directory))
                return Installation.Directory;
            return Path.Combine(DefaultDirectories.GetRoot(), Installation.Directory);
        }

        /// <summary>
        /// Returns the new backup's path, or null when the backup count is 0 or the installation
        /// folder is missing. The zip is first built next to the installation folder, then copied
        /// into the backups directory and the first copy deleted.
        /// </summary>
        public string BackupInstallation(string version, Action<string> reportProgress = null)
        {
            int backupSoftwareBeforeUpdateCount = LicenseSetting.GetBackupSoftwareBeforeUpdateCount();
            if (backupSoftwareBeforeUpdateCount == 0) return null;
            string installationFullPath = InstallationFullPath;
            if (!Directory.Exists(InstallationFullPath))
                return null;

            reportProgress?.Invoke("Backing up...");

            // A zip left from an earlier run is removed because opening the archive in create mode
            // fails if the file already exists.
            string installationBackupZipPath = installationFullPath + ".zip";

            if (File.Exists(installationBackupZipPath))
                File.Delete(installationBackupZipPath);

            ZipFileWithProgress.CreateFromDirectory(installationFullPath, installationBackupZipPath,
                progress =>
                {
                    // The fraction is floored to a whole percent, so 0.457 shows as "Backing up...
                    // 45%".
                    reportProgress?.Invoke($"Backing up... {Math.Floor(progress * 100)}%");
                });
            Directory.CreateDirectory(_backupsDirectory);
            // Listed before the new backup is copied in, so this count excludes it.
            string[] backupFilePaths = GetBackupFilePaths();
            string backupPath = Path.Combine(_backupsDirectory,
                $"{Installation.ProductCode}_{version}_{Installation.Id}_{DateTime.Now.ToString(BACKUP_DATE_FORMAT)}.zip");

            File.Copy(installationBackupZipPath, backupPath, true);
            File.Delete(installationBackupZipPath);
            // Removes the oldest so that count minus one old backups remain beside the new one:
            // with a limit of 10 and 12 existing, 12 - 10 + 1 = 3 are deleted, leaving 9 plus the
            // new one. Failed deletions are ignored.
            if (backupFilePaths.Length >= backupSoftwareBeforeUpdateCount)
            {
                foreach (FileInfo toDelete in backupFilePaths.Select(x => new FileInfo(x))
                             .OrderBy(x => x.CreationTimeUtc).ToArray()
                             .Take(backupFilePaths.Length - backupSoftwareBeforeUpdateCount + 1).ToArray())
                {
                    try
                    {
                        File.Delete(toDelete.FullName);
                    }
                    catch
                    {
                    }
                }
            }

            return backupPath;
        }

        /// <summary>
        /// Copies every file of patchDirectory to the same relative path under the installation.
        /// Existing files that match copyOnceFilesFolders aren't overwritten: config-like ones get
        /// a .template copy beside them and the rest are skipped. AddedPaths lists only targets
        /// that didn't exist before the copy and weren't template copies.
        /// </summary>
        public CopyFilesFromPatchDirectoryResult CopyFilesFromPatchDirectory(string patchDirectory, string[] copyOnceFilesFolders,
            Action onCopyError = null)
        {
            var result = new CopyFilesFromPatchDirectoryResult();
            foreach (string sourceFilePath in Directory.GetFiles(patchDirectory, "*", SearchOption.AllDirectories))
            {
                // TrimStart drops the separator left over when patchDirectory has no trailing
                // backslash, so Path.Combine gets a relative path and not a rooted one.
                string relativePath = sourceFilePath.Substring(patchDirectory.Length).TrimStart('\\');
                // Thumbs.db files are never copied, at any depth.
                if (!relativePath.ToLower().EndsWith(@"\thumbs.db") && !(relativePath.ToLower() == @"thumbs.db"))
                {
                    string targetPath = Path.Combine(InstallationFullPath, relativePath);
                    var save = true;
                    if (IsValidForAnyPattern(relativePath, copyOnceFilesFolders) && File.Exists(targetPath))
                    {
                        if (!CreateTemplateVariantForPath(targetPath))
                            continue;
                        targetPath = GetTemplateVariant(targetPath);
                        save = false;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    while (true)
                    {
                        try
                        {
                            // Up to 10 quick attempts 50 ms apart, calling onCopyError after each
                            // failure; the tenth failure is rethrown to the prompt below.
                            var retryCount = 0;
                            while (true)
                            {
                                retryCount++;
                                try
                                {
                                    bool fileNotFoundYet = !File.Exists(targetPath);
                                    File.Copy(sourceFilePath, targetPath, true);
                                    if (fileNotFoundYet && save)
                                    {
                                        result.AddedPaths.Add(targetPath);
                                    }

                                    break;
                                }
                                catch
                                {
                                    if (onCopyError != null)
                                        onCopyError();
                                    if (retryCount == 10)
                                    {
                                        throw;
                                    }

                                    Thread.Sleep(50);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Retry starts another 10 attempts for the same file; any other choice
                            // aborts the whole copy with TaskCanceledException, and files already
                            // copied stay where they are.
                            var message = new StringBuilder();
                            message.AppendFormat(
                                "Error trying to copy the file: {0}\n{1}\n\nIf it's in use then close the applications that are using it.",
                                relativePath, ex.Message);
                            var messageBoxResult = BrisaNia_InfrastructureWPF.MessageBoxWpf.MessageBox.Show(message.ToString(), MainWindowViewModel.ProductName,
                                MessageBoxImage.Question,
                                new IMessageBoxWpfButton[]
                                    {MessageBoxWpfButton.Create("Retry"), MessageBoxWpfButton.Create(MessageBoxResult.Cancel)});
                            if (messageBoxResult != "Retry")
                                throw new TaskCanceledException();
                            continue;
                        }

                        break;
                    }
                }
            }

            return result;
        }

        private bool CreateTemplateVariantForPath(string path)
        {
            return TEMPLATE_VARIANT_FOR_EXTENSIONS.Any(ext => path.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));
        }

        private static string GetTemplateVariant(string path)
        {
            return path + ".template";
        }

        /// <summary>
        /// Each pattern is a wildcard matched case-insensitively against the relative path; a null
        /// or empty pattern list matches nothing.
        /// </summary>
        public static bool IsValidForAnyPattern(string filename, string[] patterns)
        {
            if (patterns == null || patterns.Length == 0) return false;
            return patterns.Any(x => new ProductViewModel.Wildcard(x, RegexOptions.IgnoreCase).IsMatch(filename));
        }

        /// <summary>
        /// Matches every zip whose name contains _&lt;Id&gt;_, the naming BackupInstallation uses.
        /// </summary>
        private string[] GetBackupFilePaths()
        {
            return Directory.GetFiles(_backupsDirectory, "*_" + Installation.Id + "_*.zip");
        }

        /// <summary>
        /// Lists this installation's backups newest first and throws ValidationException when there
        /// are none. Each label removes the product code and id from the file name. It turns a
        /// trailing timestamp into "at dd/MM/yyyy HH:mm" and replaces underscores with spaces. For
        /// product P and id X, P_1.2_X_&lt;stamp&gt;.zip shows as "1.2 at" followed by the
        /// formatted time.
        /// </summary>
        public BackupFile[] GetBackups()
        {
            string[] backupFilePaths = GetBackupFilePaths();
            if (backupFilePaths == null || !backupFilePaths.Any())
                throw new ValidationException("There are no backups available.");
            return backupFilePaths.Select(x => new FileInfo(x)).OrderByDescending(x => x.CreationTime).Select(x =>
            {
                string input = x.NameWithoutExtension().Replace(Installation.ProductCode, string.Empty)
                    .Replace(Installation.Id, string.Empty).Trim('_');
                string[] parts = input.Split('_');
                // When the last segment isn't a timestamp in this format, the remaining text is
                // shown as it is, apart from the underscore replacement.
                if (DateTime.TryParseExact(parts.Last(), BACKUP_DATE_FORMAT,
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                {
                    input = parts.Take(parts.Length - 1).Join<string>("_");
                    input = string.Format("{0} at {1:dd/MM/yyyy HH:mm}", input, result);
                }

                return new BackupFile()
                {
                    Path = x.FullName,
                    Display = input.Replace("_", " ")
                };
            }).ToArray();
        }

        /// <summary>
        /// AddedPaths is filled by CopyFilesFromPatchDirectory and starts empty, never null.
        /// </summary>
        public class CopyFilesFromPatchDirectoryResult
        {
            public List<string> AddedPaths { get; }

            public CopyFilesFromPatchDirectoryResult()
            {
                AddedPaths = new List<string>();
            }
        }

        public class BackupFile
        {
            public string Path { get; set; }

            public string Display { get; set; }
        }
    }
}
