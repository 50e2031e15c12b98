/*
 * Provides the main window's commands. Each command getter calls NewCommand with a private
 * _Execute handler. Most handlers do one of two things. Some swap ControlViewModel to host a
 * sub-screen, such as the settings or software-installation view. Others act on the shared
 * Installations collection and the license state. Installing runs in two stages: InstallSoftware
 * opens the installer view, and that view's InstallationsAdded event feeds AddInstallation, which
 * creates a ProductViewModel, rebuilds the site grouping and starts that product's update. License
 * handlers read LicenseSetting, and after a license change they re-read HasActiveLicense and
 * reload the installation list.
 */
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Client.Entities;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using GalbeLia.Constants;
using GalbeLia.Controls.InstallSoftware;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Controls.Product;
using GalbeLia.Controls.Settings;
using GalbeLia.Helper;
using GalbeLia.Infrastructure;
using BrisaNia_InfrastructureWPF.Windows;
using IWshRuntimeLibrary;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Input;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using Brisania.Licensing.LicenseServerClient;
using Microsoft.Web.Administration;
using Brisania.Licensing.Common.Utils.Exceptions;

namespace GalbeLia
{
    public partial class MainWindowViewModel
    {
        public System.Windows.Input.ICommand UseActivationCodeCommand
        {
            get
            {
                return NewCommand(UseActivationCodeCommand_Execute);
            }
        }
        /// <summary>
        /// Prompts for a code, and a null or empty answer does nothing. The license update is
        /// awaited synchronously inside the LoadAsync work delegate, blocking that delegate until
        /// the server call ends. The second delegate re-reads the license flag and reloads
        /// installations so that products covered by the new license are listed.
        /// </summary>
        private void UseActivationCodeCommand_Execute(object obj)
        {
            var activationCode = InputBox.GetValue("Activation code");

            if (!string.IsNullOrEmpty(activationCode))
            {
                LoadAsync(() => { Licensing.UpdateLicenseAsync(activationCode).GetAwaiter().GetResult(); },
                    () =>
                    {
                        RefreshHasActiveLicense();
                        RefreshInstallations();
                    },
                    "Updating license...");
            }
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return NewCommand(RefreshCommand_Execute);
            }
        }
        /// <summary>
        /// When a sub-screen is shown, only that sub-screen is refreshed, and only if it implements
        /// IRefresh; otherwise the command does nothing. With no sub-screen, the installation list
        /// is reloaded through the LoadAsync path.
        /// </summary>
        private void RefreshCommand_Execute(object obj)
        {
            if (ControlViewModel != null)
            {
                if (ControlViewModel is IRefresh refresh)
                {
                    refresh.Refresh();
                }
            }
            else
            {
                RefreshInstallations(true);
            }
        }

        public System.Windows.Input.ICommand ShowOptionsCommand
        {
            get
            {
                return NewCommand(ShowOptionsCommand_Execute);
            }
        }
        /// <summary>
        /// Each call builds a fresh SettingsViewModel. Assigning it to ControlViewModel makes that
        /// setter hook its Closed event, which later clears ControlViewModel, and call its
        /// Initialize.
        /// </summary>
        private void ShowOptionsCommand_Execute(object obj)
        {
            var vm = new SettingsViewModel(this);
            vm.Saved += SettingsViewModel_Saved;
            this.ControlViewModel = vm;
        }
        /// <summary>
        /// ScreenTitle and PatCodeNotEmpty are computed from LicenseSetting on every read, so after
        /// saving only change notifications are needed for bindings to pick up new values.
        /// </summary>
        private void SettingsViewModel_Saved(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ScreenTitle));
            OnPropertyChanged(nameof(PatCodeNotEmpty));
        }

        public System.Windows.Input.ICommand DisableBetaCommand
        {
            get
            {
                return NewCommand(DisableBetaCommand_Execute);
            }
        }
        /// <summary>
        /// Goes through the Beta setter, which re-runs the update-available check on every
        /// installation only when the value actually changes.
        /// </summary>
        private void DisableBetaCommand_Execute(object obj)
        {
            this.Beta = false;
        }

        public System.Windows.Input.ICommand DisableMasterCommand
        {
            get
            {
                return NewCommand(DisableMasterCommand_Execute);
            }
        }
        /// <summary>
        /// Turning Master off only re-checks updates; unlike turning it on, it leaves Beta as it
        /// is.
        /// </summary>
        private void DisableMasterCommand_Execute(object obj)
        {
            this.Master = false;
        }

        public System.Windows.Input.ICommand ShowCommandLineOptionsCommand
        {
            get
            {
                return NewCommand(ShowCommandLineOptionsCommand_Execute);
            }
        }
        private void ShowCommandLineOptionsCommand_Execute(object obj)
        {
            MessageBox.Show(MainArgKey.GetCommandLineHelpText());
        }

        public System.Windows.Input.ICommand LicenseInfoCommand
        {
            get
            {
                return NewCommand(LicenseInfoCommand_Execute);
            }
        }
        /// <summary>
        /// Builds one text block from the stored license, listing products first and then modules,
        /// and shows it in a message box titled with ScreenTitle. When both lists are null, or both
        /// yield nothing, the box shows a fallback line instead.
        /// </summary>
        private void LicenseInfoCommand_Execute(object obj)
        {
            var sb = new StringBuilder();

            var prods = LicenseSetting.GetLicenseProducts();
            var modules = LicenseSetting.GetLicenseModules();

            if (prods != null || modules != null)
            {
                if (prods != null)
                {
                    // Ordered by product name, then reduced to distinct product codes so each
                    // product is listed once even when the license holds several entries for it.
                    var products = prods
                        .OrderBy(x => x.Product)
                        .Select(x => x.ProductCode)
                            .Distinct()
                            .ToArray();

                    for (int i = 0; i < products.Length; i++)
                    {
                        var productCode = products[i];

                        // Of several entries with the same code, the one with the latest
                        // ValidUntil wins, so two entries for one product produce a single line
                        // carrying the later expiry. First cannot come up empty, because the code
                        // was taken from the same list.
                        var product = prods
                                .Where(x => x.ProductCode == productCode)
                                .OrderByDescending(x => x.ValidUntil)
                                .First();

                        // Argument 1, the expiry formatted day/month/year, is printed before
                        // argument 0, the product name, so each line reads as date, dash, name.
                        sb.AppendLine("{1:dd/MM/yyyy} - {0}", product.Product, product.ValidUntil);
                    }
                }

                if (modules != null)
                {
                    var productCodes = modules
                        .OrderBy(x => x.Product)
                        .Select(x => x.ProductCode)
                        .Distinct()
                        .ToArray();

                    for (int i = 0; i < productCodes.Length; i++)
                    {
                        var productCode = productCodes[i];

                        // Unlike products, modules are not collapsed by expiry. Every module entry
                        // for the code is listed, sorted by module name, so a module licensed
                        // twice appears twice.
                        var moduleArr = modules
                            .Where(x => x.ProductCode == productCode)
                            .OrderBy(x => x.Module)
                            .ToArray();

                        for (int j = 0; j < moduleArr.Length; j++)
                        {
                            var module = moduleArr[j];

                            sb.AppendLine("{2:dd/MM/yyyy} - {0}: {1}", module.Product, module.Module, module.ValidUntil);
                        }
                    }
                }
            }

            // Covers both lists being null as well as both being present but empty.
            if (sb.Length == 0)
            {
                sb.Append("No license available.");
            }

            MessageBox.Show(sb.ToString(), ScreenTitle);
        }

        public System.Windows.Input.ICommand InstallSoftwareCommand
        {
            get
            {
                return NewCommand(InstallSoftwareCommand_Execute);
            }
        }
        private void InstallSoftwareCommand_Execute(object obj)
        {
            InstallSoftware();
        }
        /// <summary>
        /// Opens the install screen over the current Installations and IIS state; site, when given,
        /// goes to the new view. configure runs after the InstallationsAdded subscription but
        /// before the assignment to ControlViewModel. Its settings are therefore in place when that
        /// setter calls Initialize.
        /// </summary>
        public void InstallSoftware(IisSiteViewModel site = null, Action<InstallSoftwareViewModel> configure = null)
        {
            var vm = new InstallSoftwareViewModel(this, Installations, _iis, site);
            vm.InstallationsAdded += InstallSoftwareViewModel_InstallationAdded;

            configure?.Invoke(vm);

            this.ControlViewModel = vm;
        }
        public void StartInstallOfMissingProductDependencies(IisSiteViewModel site, string[] productCodes, Action afterInstall = null)
        {
            var configure = new Action<InstallSoftwareViewModel>(vm =>
            {
                vm.OnlyCheckedProducts = true;
                vm.ShowFilter = false;
                vm.Message = "The update requires certain products which are missing. The update will automatically continue.";
                vm.CheckProductCodes(productCodes);

                if (afterInstall != null)
                {
                    vm.ExecuteAfterInstall(afterInstall);
                }
            });

            // Reuses an open install screen instead of replacing it. The check uses GetType, so
            // only an exact InstallSoftwareViewModel counts. In the reuse case configure is
            // applied directly and site is not passed on.
            if (this.ControlViewModel == null ||
                this.ControlViewModel.GetType() != typeof(InstallSoftwareViewModel))
            {
                InstallSoftware(site, configure);
            }
            else
            {
                var vm = (InstallSoftwareViewModel)this.ControlViewModel;
                configure(vm);
            }
        }
        /// <summary>
        /// Refreshes the IIS data first so that newly created applications can be found. For an
        /// installation with an application path, Single needs exactly one application of its site
        /// whose cleaned-up path equals the cleaned-up configured path. Each installation is then
        /// added with the dependency check skipped.
        /// </summary>
        private void InstallSoftwareViewModel_InstallationAdded(object sender, InstallSoftwareViewModel.InstallationsAddedEventArgs e)
        {
            _iis?.Refresh();

            foreach (var installation in e.Installations)
            {
                IisApplicationViewModel iisApplication = null;
                if (!string.IsNullOrEmpty(installation.ProductConfiguration.ApplicationPath))
                {
                    iisApplication = installation.ProductConfiguration.Site.Applications.Single(x => x.Path.CleanupApplicationPath() == installation.ProductConfiguration.ApplicationPath.CleanupApplicationPath());
                }

                AddInstallation(installation.InstallationId, iisApplication, installation.ProductConfiguration.Beta, skipProductDependencyCheck: true);
            }
        }
        /// <summary>
        /// The view joins Installations before SiteInstallations is rebuilt, because the rebuild
        /// groups the current Installations. The update then starts with the beta flag, version
        /// type, force flag and dependency-check flag passed by position. With closeAfterInstall,
        /// the window closes once this view raises Updated.
        /// </summary>
        private void AddInstallation(string installationId, IisApplicationViewModel iisApplication, bool beta, UpdateVersionType? updateVersionType = null, bool forceUpdate = false, bool closeAfterInstall = false, bool skipProductDependencyCheck = false)
        {
            var vm = NewProductViewModel(installationId, iisApplication, true);
            Installations.Add(vm);

            RefreshSiteInstallations();

            vm.Update(
                false,
                forceUpdate,
                null,
                beta,
                updateVersionType,
                null,
                null,
                null,
                skipProductDependencyCheck);

            if (closeAfterInstall)
            {
                vm.Updated += (s, e) => this.Close();
            }
        }

        public System.Windows.Input.ICommand UpdateAllCommand
        {
            get
            {
                return NewCommand(UpdateAllCommand_Execute);
            }
        }
        /// <summary>
        /// Fires each installation's own UpdateCommand in list order. Unlike UpdateProducts, no
        /// completion counting or StartupCompleted follows.
        /// </summary>
        private void UpdateAllCommand_Execute(object obj)
        {
            foreach (var item in Installations)
            {
                item.UpdateCommand.Execute(null);
            }
        }
    }
}
