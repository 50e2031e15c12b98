/*
 * Represents one installed product and carries out its update and removal. The Installation record
 * is read from license settings at construction, and a background check for a newer version runs
 * unless the installation is new. Update first looks for missing product dependencies: it hands
 * them to the main window, which installs them and then calls Update again with the dependency
 * check skipped, or it runs UpdateInstallation. That method downloads the version, backs up,
 * extracts, copies files while the application pool is stopped, records the new version, calls the
 * product installer hook, registers the change and deletes the temporary files. Removal asks for
 * confirmation, then undoes the installer, IIS and license records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Entities;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.LicenseServerClient;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using GalbeLia.Constants;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Helper;
using GalbeLia.Infrastructure;
using BrisaNia_Infrastructure;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;

namespace GalbeLia.Controls.Product
{
    /// <summary>
    /// One installation in the main window: its update (dependencies, download, backup, files, installer hook, server), removal and installation notes.
    /// </summary>
    public class ProductViewModel : ControlViewModelBase
    {
        #region Fields (8)

        private readonly MainWindowViewModel _mainWindow;
        private readonly IisViewModel _iis;
        private readonly Installation _installation;
        /// <summary>
        /// True until the first successful update. It tells the downloader and the installer hook
        /// whether this is a first install (Installed) or an update (Updated).
        /// </summary>
        private bool _isNewInstallation;
        private bool _isUpdating;
        private string _availableVersion;
        private string _progressText;
        private List<InstallationNoteViewModel> _installationNotes;

        #endregion Fields

        #region Constructors (1)

        public ProductViewModel(MainWindowViewModel parent, string installationId, IisViewModel iis, IisApplicationViewModel iisApplication, bool isNewInstallation = false) : base(parent)
        {
            _mainWindow = parent;
            _iis = iis;
            _installation = LicenseSetting.GetInstallation(installationId);
            _isNewInstallation = isNewInstallation;
            IisApplication = iisApplication;
            InstallationsSteps = new ProductInstallationStepsViewModel(this);
            // The notes are built right away so the steps show before any update.
            RefreshInstallationSteps();

            if (!isNewInstallation)
            {
                // A new installation skips the update check.
                CheckUpdateAvailableAsync();
            }
        }

        #endregion Constructors

        #region Properties (19)

        public string InstallationId => _installation.Id;
        public string ProductCode => _installation.ProductCode;
        public string ParentProductCode => _installation.ParentProductCode;
        public string InstallationDescription => _installation.Description;
        public string ProductDescription => _installation.ProductDescription;
        public string Version => _installation.Version;
        public bool Beta => _installation.Beta;
        public DateTime UpdatedAt => _installation.UpdatedAt;
        public string DirectoryFullPath => _installation.DirectoryFullPath;
        public IisApplicationViewModel IisApplication { get; }
        public ProductInstallationStepsViewModel InstallationsSteps { get; }

        public List<InstallationNoteViewModel> InstallationNotes
        {
            get => _installationNotes;
            private set
            {
                _installationNotes = value;
                OnPropertyChanged(nameof(InstallationNotes));
            }
        }

        /// <summary>
        /// UpdateCommand ignores presses while this is true.
        /// </summary>
        public bool IsUpdating
        {
            get => _isUpdating;
            private set
            {
                if (_isUpdating == value)
                    return;

                _isUpdating = value;
                OnPropertyChanged(nameof(IsUpdating));
            }
        }

        /// <summary>
        /// The newer version found by <see cref="CheckUpdateAvailableAsync"/>, else null.
        /// </summary>
        public string AvailableVersion
        {
            get => _availableVersion;
            private set
            {
                if (string.Equals(_availableVersion, value, StringComparison.Ordinal))
                    return;

                _availableVersion = value;
                OnPropertyChanged(nameof(AvailableVersion));
                OnPropertyChanged(nameof(UpdateAvailable));
            }
        }

        public bool UpdateAvailable => AvailableVersion != null;

        public string ProgressText
        {
            get => _progressText;
            private set
            {
                _progressText = value;
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public event EventHandler<UpdatedEventArgs> Updated;
        public event EventHandler<UpdateErrorEventArgs> UpdateError;
        public event EventHandler Removed;

        #endregion Properties

        #region Methods (10)

        // Public Methods (3) 

        /// <summary>
        /// Looks in the background for a version newer than the installed one, of the kind (production, beta, master) the main window shows.
        /// </summary>
        public void CheckUpdateAvailableAsync()
        {
            // Read once here, so toggling the main window's settings during the check does not
            // affect it.
            var beta = _mainWindow.Beta;
            var master = _mainWindow.Master;

            LoadAsync(
                load: () => master ? GetLatestBuild(null, null)?.BuildNumber : GetLatestVersion(beta),
                action: latestVersion =>
                {
                    // The found version is kept only if it is newer; see IsNewer for the
                    // unparsable cases.
                    AvailableVersion = IsNewer(latestVersion, Version) ? latestVersion : null;
                });
        }

        /// <summary>
        /// Packs the arguments into UpdateProductParameters for the main overload.
        /// </summary>
        public void Update(bool master, bool forceUpdate, ProductVersionInfo productVersion, bool beta, UpdateVersionType? updateVersionType, string[] copyOnceFilesFolders, string buildDefinitionName, string buildBranchName, bool skipProductDependencyCheck)
        {
            Update(new UpdateProductParameters
            {
                Master = master,
                ForceUpdate = forceUpdate,
                ProductVersion = productVersion,
                Beta = beta,
                UpdateVersionType = updateVersionType,
                CopyOnceFilesFolders = copyOnceFilesFolders,
                BuildDefinitionName = buildDefinitionName,
                BuildBranchName = buildBranchName,
                SkipProductDependencyCheck = skipProductDependencyCheck,
            });
        }

        /// <summary>
        /// Updates in the background: missing product dependencies are installed first (the update goes on after their install),
        /// then the new version is downloaded and installed; raises <see cref="Updated"/> or <see cref="UpdateError"/>.
        /// </summary>
        public void Update(UpdateProductParameters parameters)
        {
            // Set before the background work, so repeated presses are ignored until the callback
            // clears it.
            IsUpdating = true;

            LoadAsync(
                load: () =>
                {
                    try
                    {
                        // When started with the NoWindow argument, missing dependencies end the
                        // update with an error instead of handing them to the main window.
                        var missingProductDependencies = parameters.SkipProductDependencyCheck ? new string[0] : GetMissingProductDependencies();
                        if (missingProductDependencies.Any() && MainArgs.HasKey(MainArgKey.NoWindow))
                            throw new ValidationException("The update requires products which are missing: " + missingProductDependencies.Join(", "));
                        // Either dependencies are missing and the result is null, or the update
                        // ran and the list is empty.
                        return (missingProductDependencies, result: missingProductDependencies.Any() ? null : UpdateInstallation(parameters), exception: (Exception)null);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are caught into the tuple so the callback can pass them to
                        // UpdateError subscribers.
                        return (new string[0], null, ex);
                    }
                },
                action: update =>
                {
                    IsUpdating = false;
                    ProgressText = null;

                    if (update.exception != null)
                    {
                        // UpdateError subscribers take over error handling; without any, the
                        // exception goes to HandleException.
                        if (UpdateError != null)
                            UpdateError(this, new UpdateErrorEventArgs(update.exception));
                        else
                            HandleException(update.exception);
                        return;
                    }

                    if (update.missingProductDependencies.Any())
                    {
                        // Set before queuing the rerun, so the call made after the dependencies
                        // install goes straight to UpdateInstallation.
                        parameters.SkipProductDependencyCheck = true;
                        _mainWindow.StartInstallOfMissingProductDependencies(IisApplication?.Site, update.missingProductDependencies, () => Update(parameters));
                        return;
                    }

                    // An error message is shown, yet the version notifications and Updated still
                    // fire; AvailableVersion is cleared only on success.
                    if (update.result.ErrorMessage != null)
                        HandleException(new ValidationException(update.result.ErrorMessage));
                    else
                        AvailableVersion = null;
                    OnPropertyChanged(nameof(Version));
                    OnPropertyChanged(nameof(Beta));
                    OnPropertyChanged(nameof(UpdatedAt));
                    Updated?.Invoke(this, new UpdatedEventArgs(update.result));
                },
                msg: "Updating " + (InstallationDescription ?? ProductDescription) + "...",
                canBeCancelled: false);
        }

        // Private Methods (7) 

        private string[] GetMissingProductDependencies()
        {
            var installations = LicenseSetting.GetInstallations();
            var site = IisApplication?.Site;

            // Without a site, a dependency is missing when no installation of its code exists
            // anywhere. With a site, it is missing when no installation of it is in that site and
            // no reuse from another site is recorded. Null dependency codes mean nothing is
            // missing.
            return (Licensing.GetProduct(ProductCode).ProductDependencyCodes ?? new string[0])
                .Where(code => site == null
                    ? !installations.Any(x => x.ProductCode == code)
                    : !_mainWindow.Installations.Any(x => x.ProductCode == code && x.IisApplication?.Site == site) && LicenseSetting.GetSiteApplicationInstalledInOtherSite(site.Name, code) == null)
                .ToArray();
        }

        private ClientUpdaterOutput.ProductUpdateResult UpdateInstallation(UpdateProductParameters parameters)
        {
            // Temp folder per product code; the zip and patch folder are named by installation Id,
            // so installations of the same product do not collide.
            var tempDirectory = DefaultDirectories.GetTemp(ProductCode);
            var zipPath = Path.Combine(tempDirectory, InstallationId + ".zip");
            var patchDirectory = Path.Combine(tempDirectory, InstallationId);
            // A master build is never marked beta.
            var result = new ClientUpdaterOutput.ProductUpdateResult { ProductCode = ProductCode, Beta = parameters.Beta && !parameters.Master };

            ReportProgress(UpdateProgress.DownloadStart, "Downloading...");
            if (parameters.Master)
            {
                var build = GetLatestBuild(parameters.BuildDefinitionName, parameters.BuildBranchName);
                result.Version = build?.BuildNumber;
                // No build gives VersionNotFound; a build number equal to the current Version
                // without ForceUpdate gives NoNewVersionAvailable with no download. Otherwise the
                // download result decides: Completed becomes NewVersionDownloaded and anything
                // else becomes Error. With build "1.2.3" and Version "1.2.3", nothing is
                // downloaded.
                result.DownloadStatus = build == null ? DownloadStatus.VersionNotFound
                    : !parameters.ForceUpdate && build.BuildNumber == Version ? DownloadStatus.NoNewVersionAvailable
                    : DevopsApi.DownloadMasterBuild(build.BuildId, zipPath).GetAwaiter().GetResult() == DownloadStatus.Completed ? DownloadStatus.NewVersionDownloaded
                    : DownloadStatus.Error;
                if (result.DownloadStatus == DownloadStatus.Error)
                    result.ErrorMessage = "The master build " + build.BuildNumber + " could not be downloaded.";
            }
            else
            {
                // A specific ProductVersion is passed only when the update type is Select.
                var select = parameters.UpdateVersionType == UpdateVersionType.Select;
                var downloader = new ProductDownloader();
                downloader.DownloadingVersion += (s, e) => ReportProgress(UpdateProgress.DownloadStart,
                    e.Progress == null ? "Waiting to download..." : e.Progress < 0 ? "Downloading..." : $"Downloading... {Math.Floor(e.Progress.Value * 100)}%");
                result.DownloadStatus = downloader.DownloadProductVersion(ProductCode, ParentProductCode, parameters.Beta, zipPath, _isNewInstallation, Version,
                    select ? parameters.ProductVersion : null, parameters.ForceUpdate, select);
                result.Version = downloader.CurrentVersion;
            }
            ReportProgress(UpdateProgress.DownloadEnd, null);

            // Anything but a downloaded new version returns before any file is touched; Version
            // stays the current one unless the download reported another.
            if (result.DownloadStatus != DownloadStatus.NewVersionDownloaded)
            {
                result.Version = result.Version ?? Version;
                return result;
            }

            var productInstaller = new ProductInstaller(_installation);

            ReportProgress(UpdateProgress.BackupStart, null);
            // The current version is backed up before any files are replaced.
            productInstaller.BackupInstallation(Version, text => ReportProgress(UpdateProgress.BackupStart, text));
            ReportProgress(UpdateProgress.BackupEnd, null);

            ReportProgress(UpdateProgress.UpdateFilesStart, "Extracting...");
            // A leftover patch folder is deleted so extraction starts from an empty folder.
            if (Directory.Exists(patchDirectory))
                Directory2.DeleteDirectory(patchDirectory);
            ZipFileWithProgress.ExtractToDirectory(zipPath, patchDirectory, progress => ReportProgress(UpdateProgress.UpdateFilesStart, $"Extracting... {Math.Floor(progress * 100)}%"));

            var applicationPool = IisApplication?.ApplicationPool;
            // The pool is stopped only if it was running, and the finally block starts it again
            // even when copying throws; a pool that was stopped stays stopped.
            var restartApplicationPool = applicationPool?.IsStarted == true;
            ProductInstaller.CopyFilesFromPatchDirectoryResult copyResult;
            try
            {
                if (restartApplicationPool)
                    applicationPool.Stop();

                ReportProgress(UpdateProgress.UpdateFilesStart, "Updating files...");
                copyResult = productInstaller.CopyFilesFromPatchDirectory(patchDirectory, parameters.CopyOnceFilesFolders,
                    () => ReportProgress(UpdateProgress.UpdateFileError, "A file is in use, retrying..."));
            }
            finally
            {
                if (restartApplicationPool)
                    applicationPool.Start();
            }

            LicenseSetting.UpdateInstallation(InstallationId, version: result.Version, updatedAt: DateTime.Now,
                patchFiles: (_installation.PatchFiles ?? new string[0]).Union(copyResult.AddedPaths).ToArray(), beta: result.Beta);

            var installer = ProductInstallerHelper.GetProductInstaller(ProductCode, ParentProductCode);
            // A new installation always gets Installed; an existing one gets Updated only when the
            // installer's UpdateInstallation flag is true.
            if (_isNewInstallation)
                installer?.Installed(_installation);
            else if (installer?.UpdateInstallation == true)
                installer.Updated(_installation);

            Licensing.UpdateInstallation(_installation);

            // Temporary files are deleted only on this success path.
            File.Delete(zipPath);
            Directory2.DeleteDirectory(patchDirectory);
            ReportProgress(UpdateProgress.UpdateFilesEnd, null);

            // The steps are refreshed while the new-install flag still holds its old value; only
            // then is the flag cleared for later updates.
            RefreshInstallationSteps();
            _isNewInstallation = false;

            return result;
        }

        private void RefreshInstallationSteps()
        {
            InstallationsSteps.Refresh(_isNewInstallation);
            InstallationNotes = InstallationsSteps.Steps
                .Select(step =>
                {
                    var note = new InstallationNoteViewModel(this, this, step);
                    // Executing a note saves the step state.
                    note.Executed += (s, e) => InstallationsSteps.Save();
                    return note;
                })
                .ToList();
        }

        private void ReportProgress(UpdateProgress progress, string text)
        {
            // The update callback resets the text to null when the update finishes.
            ProgressText = text;
        }

        private Build GetLatestBuild(string buildDefinitionName, string buildBranchName)
        {
            // The build definition name defaults to the product code, and the branch defaults to
            // the one in license settings.
            return DevopsApi.GetLatestBuild(buildDefinitionName ?? ProductCode, null, buildBranchName ?? LicenseSetting.GetBuildBranchName()).GetAwaiter().GetResult();
        }

        private string GetLatestVersion(bool beta)
        {
            using (var client = AuthenticatedClientServiceClient.Default())
            {
                // The server is asked for the latest version of this product and its parent, for
                // this machine's serial, in the requested beta channel; no version gives null.
                var latestVersion = client.GetLatestProductVersionByParameters(new GetLatestProductVersionParameters
                {
                    Serial = MachineKey.Get(),
                    ProductCode = ProductCode,
                    ParentProductCode = ParentProductCode,
                    Beta = beta,
                }).ThrowPossibleException().Result;

                return latestVersion == null ? null : new ProductVersionInfo(latestVersion).ToString();
            }
        }

        private static bool IsNewer(string version, string currentVersion)
        {
            // Unparsable or null candidates never count as newer. An unparsable current version
            // makes any parsable candidate newer; otherwise "2.1.0" against "2.0.5" is newer and
            // "2.0.5" against "2.0.5" is not.
            if (!System.Version.TryParse(version ?? string.Empty, out var parsedVersion))
                return false;

            return !System.Version.TryParse(currentVersion ?? string.Empty, out var parsedCurrentVersion) || parsedVersion > parsedCurrentVersion;
        }

        #endregion Methods

        #region Commands

        public ICommand UpdateCommand { get { return NewCommand(UpdateCommand_Execute, nameof(UpdateCommand)); } }

        private void UpdateCommand_Execute(object obj)
        {
            if (IsUpdating)
                return;

            // Always the latest version, in the main window's current beta and master mode.
            Update(new UpdateProductParameters { UpdateVersionType = UpdateVersionType.Latest, Beta = _mainWindow.Beta, Master = _mainWindow.Master });
        }

        public ICommand RemoveCommand { get { return NewCommand(RemoveCommand_Execute, nameof(RemoveCommand)); } }

        private void RemoveCommand_Execute(object obj)
        {
            if (MessageBox.Show($"Are you sure you want to remove the installation '{InstallationDescription ?? ProductDescription}'?", MainWindowViewModel.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            LoadAsync(
                load: () =>
                {
                    // The installer hook runs first, then the IIS application is removed, then the
                    // local and then the licensing records; Removed fires only after all of these
                    // have run.
                    ProductInstallerHelper.GetProductInstaller(ProductCode, ParentProductCode)?.Uninstalled(_installation);
                    if (IisApplication != null)
                        _iis?.RemoveApplication(IisApplication.Site.Name, IisApplication.Path);
                    LicenseSetting.RemoveInstallation(InstallationId);
                    Licensing.RemoveInstallation(InstallationId);
                },
                action: () =>
                {
                    Removed?.Invoke(this, EventArgs.Empty);
                },
                msg: "Removing...",
                canBeCancelled: false);
        }

        #endregion Commands

        /// <summary>
        /// Mutable, because Update switches on SkipProductDependencyCheck before it queues a rerun.
        /// </summary>
        public class UpdateProductParameters
        {
            public bool Master { get; set; }
            public bool ForceUpdate { get; set; }
            public ProductVersionInfo ProductVersion { get; set; }
            public bool Beta { get; set; }
            public UpdateVersionType? UpdateVersionType { get; set; }
            public string[] CopyOnceFilesFolders { get; set; }
            public string BuildDefinitionName { get; set; }
            public string BuildBranchName { get; set; }
            public bool SkipProductDependencyCheck { get; set; }
        }

        public class UpdatedEventArgs : EventArgs
        {
            public UpdatedEventArgs(ClientUpdaterOutput.ProductUpdateResult result)
            {
                Result = result;
            }

            public ClientUpdaterOutput.ProductUpdateResult Result { get; }
        }

        public class UpdateErrorEventArgs : EventArgs
        {
            public UpdateErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        /// <summary>
        /// A regular expression from a file pattern: * is any text, ? any character.
        /// </summary>
        public class Wildcard : Regex
        {
            public Wildcard(string pattern, RegexOptions options) : base(ToRegex(pattern), options)
            {
            }

            private static string ToRegex(string pattern)
            {
                // The pattern is escaped first, then the escaped * and ? are turned back into
                // wildcards and the result is anchored at both ends: "*.config" becomes
                // "^.*\.config$".
                return "^" + Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            }
        }
    }
}
