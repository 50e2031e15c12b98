/*
 * Edits the application's settings. Initialize loads each value from LicenseSetting into bindable
 * properties, and SaveCommand writes them back, mirrors the run-as-administrator choice into the
 * current user's registry, raises Saved and the static SettingsSaved, then closes. CancelCommand
 * closes without saving. Most editable properties raise a change for SaveCommand along with their
 * own name, and turning IsServerInstallation on pushes related options. Initialize must run before
 * the values are shown, since it also records the starting run-as-administrator state that
 * RunAsAdministratorIsSetToEnabled compares against.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalbeLia.Helper;
using GalbeLia.Infrastructure;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;

namespace GalbeLia.Controls.Settings
{
    public class SettingsViewModel : ControlViewModelBase, IMainWindowControlViewModel
    {
        #region Events

        /// <summary>
        /// Raised by both Save and Cancel, through Close.
        /// </summary>
        public event EventHandler Closed;

        #endregion

        #region Properties

        string? _pat;
        public string? Pat
        {
            get { return _pat; }
            set
            {
                if (string.Equals(_pat, value, StringComparison.Ordinal))
                    return;

                _pat = value;
                // Notifies CheckPat and SaveCommand as well as Pat, so bindings on those commands
                // are read again when the token changes.
                OnPropertyChanged(nameof(CheckPat));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(Pat));
            }
        }

        string? _buildBranchName;
        public string? BuildBranchName
        {
            get { return _buildBranchName; }
            set
            {
                if (string.Equals(_buildBranchName, value, StringComparison.Ordinal))
                    return;

                _buildBranchName = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(BuildBranchName));
            }
        }

        bool _updateAllOnStartup;
        public bool UpdateAllOnStartup
        {
            get { return _updateAllOnStartup; }
            set
            {
                if (_updateAllOnStartup == value)
                    return;

                _updateAllOnStartup = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(UpdateAllOnStartup));
            }
        }

        bool _betaOnStartup;
        public bool BetaOnStartup
        {
            get { return _betaOnStartup; }
            set
            {
                if (_betaOnStartup == value)
                    return;

                _betaOnStartup = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(BetaOnStartup));
            }
        }
        
        bool _masterOnStartup;
        public bool MasterOnStartup
        {
            get { return _masterOnStartup; }
            set
            {
                if (_masterOnStartup == value)
                    return;

                _masterOnStartup = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(MasterOnStartup));
            }
        }

        bool _backupSoftwareBeforeUpdate;
        public bool BackupSoftwareBeforeUpdate
        {
            get { return _backupSoftwareBeforeUpdate; }
            set
            {
                if (_backupSoftwareBeforeUpdate == value)
                    return;

                _backupSoftwareBeforeUpdate = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(BackupSoftwareBeforeUpdate));
            }
        }

        int _backupSoftwareBeforeUpdateCount;
        public int BackupSoftwareBeforeUpdateCount
        {
            get { return _backupSoftwareBeforeUpdateCount; }
            set
            {
                if (_backupSoftwareBeforeUpdateCount == value)
                    return;

                _backupSoftwareBeforeUpdateCount = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(BackupSoftwareBeforeUpdateCount));
            }
        }

        bool _isServerInstallation;
        public bool IsServerInstallation
        {
            get { return _isServerInstallation; }
            set
            {
                if (_isServerInstallation == value)
                    return;

                _isServerInstallation = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(IsServerInstallation));
                // Turning server installation on forces startup updates off and backups on;
                // turning it off leaves both as they are.
                if (value)
                {
                    UpdateAllOnStartup = false;
                    if (!BackupSoftwareBeforeUpdate)
                        BackupSoftwareBeforeUpdate = true;
                }
            }
        } 

        /// <summary>
        /// The run-as-administrator value as loaded by Initialize; it stays false if Initialize
        /// never runs.
        /// </summary>
        private bool _originalRunAsAdministrator;
        private bool _runAsAdministrator;
        public bool RunAsAdministrator
        {
            get { return _runAsAdministrator; }
            set
            {
                if (_runAsAdministrator == value)
                    return;

                _runAsAdministrator = value;
                OnPropertyChanged(nameof(RunAsAdministratorIsSetToEnabled));
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(RunAsAdministrator));
            }
        }

        public bool RunAsAdministratorIsSetToEnabled
        {
            // True only for a change from false to true in this session: a value loaded as false
            // and then checked gives true, while a value loaded as true always gives false.
            get { return !_originalRunAsAdministrator && RunAsAdministrator; }
        }

        bool _showActivationCode;

        public bool ShowActivationCode
        {
            get { return _showActivationCode; }
            set
            {
                if (_showActivationCode == value)
                    return;

                _showActivationCode = value;
                OnPropertyChanged(nameof(ShowActivationCode));
            }
        }

        string? _activationCode;

        public string? ActivationCode
        {
            get { return _activationCode; }
            set
            {
                if (string.Equals(_activationCode, value, StringComparison.Ordinal))
                    return;

                _activationCode = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(ActivationCode));
            }
        }

        string? _backupFolderName;
        public string? BackupFolderName
        {
            get { return _backupFolderName; }
            set
            {
                if (string.Equals(_backupFolderName, value, StringComparison.Ordinal))
                    return;

                _backupFolderName = value;
                OnPropertyChanged(nameof(SaveCommand));
                OnPropertyChanged(nameof(BackupFolderName));
            }
        }

        private void Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        public SettingsViewModel(ViewModelBase parent) : base(parent) { }

        #region Commands

        public ICommand CheckPat
        {
            get { return NewCommand(CheckPat_Execute, nameof(CheckPat)); }
        }

        private void CheckPat_Execute(object obj)
        {
            LoadAsync(
                load: () =>
                {
                    // Waits synchronously on the token check and returns its boolean result.
                    return DevopsApi.CheckPat(Pat!).Result;
                },
                action: (verified) =>
                {
                    string verifiedPAT = verified ? "verified" : "denied";
                    System.Windows.MessageBox.Show($"Personal Access Token {verifiedPAT}", "Verify PAT", System.Windows.MessageBoxButton.OK);
                });
        }

        public ICommand CancelCommand { get { return NewCommand(CancelCommand_Execute, nameof(CancelCommand)); } }

        private void CancelCommand_Execute(object obj)
        {
            // Closes without writing anything back; edited values live only in this instance.
            Close();
        }

        #endregion

        #region Methods
        public void Initialize()
        {
            // A missing server-installation setting counts as false. It is loaded first, so the
            // values read next overwrite the side effects its setter applies.
            IsServerInstallation = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetIsServerInstallation() ?? false;
            UpdateAllOnStartup = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetUpdateAllOnStartup();
            BetaOnStartup = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetBetaOnStartup();
            MasterOnStartup = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetMasterOnStartup();
            BackupSoftwareBeforeUpdateCount = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetBackupSoftwareBeforeUpdateCount();
            // A stored count of 0 means backups are off: a stored 0 leaves the option unchecked
            // and shows 10 as the count, while a stored 5 checks it and keeps 5.
            BackupSoftwareBeforeUpdate = BackupSoftwareBeforeUpdateCount > 0;
            if (BackupSoftwareBeforeUpdateCount == 0)
                BackupSoftwareBeforeUpdateCount = 10;
            RunAsAdministrator = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetRunAsAdministrator();
            // Captured after the stored value is applied, so RunAsAdministratorIsSetToEnabled
            // starts out false.
            _originalRunAsAdministrator = RunAsAdministrator;
            // Falls back to "Backups" when no folder name is stored.
            BackupFolderName = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetBackupFolderName() ?? "Backups";
            Pat = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetPat();
            BuildBranchName = Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.GetBuildBranchName();
        }

        public ICommand SaveCommand { get { return NewCommand(SaveCommand_Execute, nameof(SaveCommand)); } }
        
        public event EventHandler Saved;
        public static event EventHandler SettingsSaved;

        private void SaveCommand_Execute(object obj)
        {
            // An unchecked backup option is saved as 0, the value Initialize reads as off; a
            // checked one saves the count, for example 10.
            int? backupFilesOlderThanDays = BackupSoftwareBeforeUpdate ? BackupSoftwareBeforeUpdateCount : 0;
            // The token and the branch name are trimmed, and null becomes an empty string, before
            // EmptyAsNull is applied.
            Brisania.Licensing.Common.Client.Infrastructure.LicenseSetting.Update(
                UpdateAllOnStartup,
                RunAsAdministrator,
                IsServerInstallation,
                backupFilesOlderThanDays,
                BackupFolderName,
                BetaOnStartup,
                MasterOnStartup,
                (Pat?.Trim() ?? string.Empty).EmptyAsNull(),
                (BuildBranchName?.Trim() ?? string.Empty).EmptyAsNull());
            // Written after the settings, so the registry follows the value just saved.
            SetRunAsAdministorInRegistry(RunAsAdministrator);
            ActivationCode = ActivationCode?.Trim();
            Saved?.Invoke(this, EventArgs.Empty);
            // The instance event Saved reaches this object's subscribers, while the static
            // SettingsSaved reaches listeners of any instance.
            SettingsSaved?.Invoke(this, EventArgs.Empty);
            Close();
        }

        private void SetRunAsAdministorInRegistry(bool enabled)
        {
            // The Windows compatibility-layer flag that marks an executable to start elevated.
            string key = "~ RUNASADMIN";
            // Opened writable; if the Layers key does not exist, OpenSubKey returns null and
            // nothing is changed.
            using (var rk = GetCurrentUser().OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true))
            {
                if (rk == null)
                    return;

                // The value name is the entry assembly's file path, so the flag applies to that
                // executable only.
                string? fullPathToApplicationExe = System.Reflection.Assembly.GetEntryAssembly()!.Location;
                if (enabled)
                {
                    rk.SetValue(fullPathToApplicationExe, key);
                }
                else if (rk.GetValue(fullPathToApplicationExe) != null)
                {
                    // Deleted only when present, because DeleteValue throws for a value that is
                    // missing.
                    rk.DeleteValue(fullPathToApplicationExe);
                }
            }
        }
        private static Microsoft.Win32.RegistryKey GetCurrentUser()
        {
            // Picks the 64-bit view on 64-bit Windows even from a 32-bit process, so the same view
            // is used whatever the process bitness.
            return Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Environment.Is64BitOperatingSystem ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32);
        }
        #endregion
    }
}
