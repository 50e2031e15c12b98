/*
 * Collects the settings a user reviews before one product is installed into an IIS site:
 * description, beta flag, installation directory, application path, pool name and pool runtime
 * settings. The constructor seeds each value from the product record. For a product picked only as
 * a dependency, it also records which other sites already hold it and may preselect one. The
 * directory and pool name are templates that the Actual properties resolve through
 * ReplaceParameters, so each setter that feeds a template also announces the derived properties.
 * The nested class carries the pool settings and their choice lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Models;
using Brisania.Licensing.Common.Utils.Models;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Helper;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Microsoft.Web.Administration;

namespace GalbeLia.Controls.InstallSoftware
{
    public class ProductConfigurationViewModel : ControlViewModelBase
    {
        #region Private members

        string _installationDescription;
        bool _beta;
        string _installationDirectory;
        string _applicationPath;
        List<string> _applicationPoolNames;
        string _applicationPoolName;
        ApplicationPoolConfigurationViewModel _applicationPoolConfiguration;
        bool _showApplicationPoolConfiguration;
        IisSiteViewModel _site;
        bool _continueWithNewInstallation;
        bool _useExistingInstallationFromOtherSite;
        IisSiteViewModel _installedInOtherSite;
        /// <summary>
        /// ActualApplicationPoolName turns these characters into '.', so a site named Shop:Main
        /// used in a pool-name template ends up as Shop.Main.
        /// </summary>
        readonly char[] IllegalApplicationPoolNameCharacters = new[] { '\\', '/', '"', '|', '<', '>', ':', '*', '?', ']', '[', '+', '=', ';', ',', '@', '&' };

        #endregion Private members

        #region Ctor

        /// <summary>
        /// The site argument is used only for the lookup of a stored other-site name, while the
        /// Site property is taken from parent. otherSitesWhereApplicationIsInstalled is read only
        /// when productWasOnlySelectedBecauseItIsADependency is true.
        /// </summary>
        public ProductConfigurationViewModel(InstallSoftwareViewModel parent, IisViewModel iis, manager_product product, IisSiteViewModel site, List<IisSiteViewModel> otherSitesWhereApplicationIsInstalled, bool productWasOnlySelectedBecauseItIsADependency)
            : base(parent)
        {
            Product = product;
            // The beta flag is copied from the main window once, so later changes there do not
            // reach this object.
            Beta = FindParent<MainWindowViewModel>().Beta;
            Site = parent.Site;
            // Falls back to the product code when no default directory is set. The value may still
            // hold placeholders that ReplaceParameters resolves later.
            InstallationDirectory = !string.IsNullOrEmpty(product.DefaultDirectory) ? product.DefaultDirectory : (product.Code ?? null);
            InstallationDescription = product.Product;
            // Stays null when no IisViewModel is passed, which in turn keeps ApplicationPoolIsNew
            // false.
            ApplicationPoolNames = iis?.ApplicationPools.Select(x => x.Name).ToList();
            ApplicationPath = product.IisDefaultApplicationPath;
            ApplicationPoolName = product.IisAppPoolName;
            // Each pool setting takes the product's value, or else the enum name V40, Integrated
            // or ApplicationPoolIdentity. Enable32BitApplications and RapidFailProtectionEnabled
            // start as false.
            ApplicationPoolConfiguration = new ApplicationPoolConfigurationViewModel(this)
            {
                NetClrVersion = product.IisAppPoolNetClrVersion ?? Brisania.Licensing.Common.Models.Constants.AppPoolNetClrVersion.V40.ToString(),
                ManagedPipelineMode = product.IisAppPoolManagedPipelineMode ?? Brisania.Licensing.Common.Models.Constants.AppPoolManagedPipelineMode.Integrated.ToString(),
                Identity = product.IisAppPoolIdentity ?? Brisania.Licensing.Common.Models.Constants.AppPoolIdentity.ApplicationPoolIdentity.ToString()
            };
            // A product without a default IIS application path is treated as having no IIS
            // configuration.
            ProductHasIisConfiguration = !string.IsNullOrEmpty(product.IisDefaultApplicationPath);
            if (productWasOnlySelectedBecauseItIsADependency)
            {
                // For a product the user picked directly, IsInstalledInAnOtherSite stays false and
                // InstalledInOtherSites stays null, so the block below is skipped.
                IsInstalledInAnOtherSite = otherSitesWhereApplicationIsInstalled.Any();
                InstalledInOtherSites = otherSitesWhereApplicationIsInstalled;
            }
            if (site != null && IsInstalledInAnOtherSite)
            {
                // A remembered other-site name for this site and product comes first. If it
                // matches a candidate, that site is preselected and reuse is switched on; if it
                // matches none, nothing is selected and reuse stays off. SingleOrDefault throws
                // when two candidates share the name. Without a remembered name, a single
                // candidate is preselected but reuse stays off, and with several candidates
                // nothing is preselected.
                var installedInOtherSiteName = LicenseSetting.GetSiteApplicationInstalledInOtherSite(site.Name, product.Code);
                if (installedInOtherSiteName != null)
                {
                    InstalledInOtherSite = InstalledInOtherSites.SingleOrDefault(x => x.Name == installedInOtherSiteName);
                    UseExistingInstallationFromOtherSite = InstalledInOtherSite != null;
                }
                else
                    if (InstalledInOtherSites.Count == 1)
                        {
                            InstalledInOtherSite = InstalledInOtherSites.Single();
                        }
            }
        }

        #endregion Ctor

        public manager_product Product { get; }

        public bool ProductHasIisConfiguration { get; }

        #region InstallationDescription

        public string InstallationDescription
        {
            get { return _installationDescription; }
            set
            {
                if (string.Equals(_installationDescription, value, StringComparison.Ordinal)) return;
                _installationDescription = value;
                OnPropertyChanged(nameof(InstallationDescription));
            }
        }

        #endregion InstallationDescription

        #region Beta

        public bool Beta
        {
            get { return _beta; }
            set
            {
                if (_beta == value) return;
                _beta = value;
                OnPropertyChanged(nameof(Beta));
            }
        }

        #endregion Beta

        #region InstallationDirectory

        public string InstallationDirectory
        {
            get { return _installationDirectory; }
            set
            {
                if (string.Equals(_installationDirectory, value, StringComparison.Ordinal)) return;
                _installationDirectory = value;
                // ActualInstallationDirectory and InstallationDirectoryFullPath are derived from
                // this value, so they are announced together with it.
                OnPropertyChanged(nameof(ActualInstallationDirectory));
                OnPropertyChanged(nameof(InstallationDirectoryFullPath));
                OnPropertyChanged(nameof(InstallationDirectory));
            }
        }

        public string ActualInstallationDirectory { get { return ReplaceParameters(InstallationDirectory); } }

        public string InstallationDirectoryFullPath
        {
            get
            {
                var value = ActualInstallationDirectory;
                // A value without a drive separator counts as relative. For example, Shop\Web is
                // combined with the default root, while D:\Apps\Shop is returned unchanged and
                // null stays null.
                if (value != null && !value.Contains(@":\")) value = Path.Combine(DefaultDirectories.GetRoot(), value);
                return value;
            }
        }

        #endregion InstallationDirectory

        #region Site

        public IisSiteViewModel Site { get; }

        #endregion Site

        #region ApplicationPath

        public string ApplicationPath
        {
            get { return _applicationPath; }
            set
            {
                if (string.Equals(_applicationPath, value, StringComparison.Ordinal)) return;
                _applicationPath = value;
                // The path feeds the {Application.Path} placeholder, so every template-derived
                // property is announced again. So is ApplicationPoolIsNew, which compares the
                // resolved pool name.
                OnPropertyChanged(nameof(ActualInstallationDirectory));
                OnPropertyChanged(nameof(InstallationDirectoryFullPath));
                OnPropertyChanged(nameof(ActualApplicationPoolName));
                OnPropertyChanged(nameof(ActualApplicationPoolNameNotEqualsApplicationPoolName));
                OnPropertyChanged(nameof(ApplicationPoolIsNew));
                OnPropertyChanged(nameof(ApplicationPath));
            }
        }

        #endregion ApplicationPath

        #region ApplicationPoolName

        public List<string> ApplicationPoolNames
        {
            get { return _applicationPoolNames; }
            set
            {
                if (Equals(_applicationPoolNames, value)) return;
                _applicationPoolNames = value;
                // ApplicationPoolIsNew checks against this list, so its value can change when the
                // list is replaced.
                OnPropertyChanged(nameof(ApplicationPoolIsNew));
                OnPropertyChanged(nameof(ApplicationPoolNames));
            }
        }

        public string ApplicationPoolName
        {
            get { return _applicationPoolName; }
            set
            {
                if (string.Equals(_applicationPoolName, value, StringComparison.Ordinal)) return;
                _applicationPoolName = value;
                OnPropertyChanged(nameof(ActualApplicationPoolName));
                OnPropertyChanged(nameof(ActualApplicationPoolNameNotEqualsApplicationPoolName));
                OnPropertyChanged(nameof(ApplicationPoolIsNew));
                OnPropertyChanged(nameof(ApplicationPoolName));
            }
        }

        public string ActualApplicationPoolName
        {
            get
            {
                var value = ReplaceParameters(ApplicationPoolName);
                // The template is resolved first and the characters in
                // IllegalApplicationPoolNameCharacters are then replaced by '.'. A null template
                // stays null.
                return value?.Replace(IllegalApplicationPoolNameCharacters, '.');
            }
        }

        public bool ActualApplicationPoolNameNotEqualsApplicationPoolName
        {
            // True only when resolving or cleaning changed what was typed, for example {Site.Name}
            // resolving to Shop. A null result gives false.
            get { return ActualApplicationPoolName != null && ActualApplicationPoolName != ApplicationPoolName; }
        }

        public ApplicationPoolConfigurationViewModel ApplicationPoolConfiguration
        {
            get { return _applicationPoolConfiguration; }
            set
            {
                if (Equals(_applicationPoolConfiguration, value)) return;
                _applicationPoolConfiguration = value;
                OnPropertyChanged(nameof(ApplicationPoolConfiguration));
            }
        }

        /// <summary>
        /// True only when a site is set, the pool list is known, a name was entered and the
        /// resolved name is not among the existing pools. The comparison is case-sensitive because
        /// List.Contains uses default string equality.
        /// </summary>
        public bool ApplicationPoolIsNew { get { return Site != null && ApplicationPoolNames != null && ApplicationPoolName != null && !ApplicationPoolNames.Contains(ActualApplicationPoolName); } }

        #endregion ApplicationPoolName

        #region ShowApplicationPoolConfiguration

        public bool ShowApplicationPoolConfiguration
        {
            get { return _showApplicationPoolConfiguration; }
            set
            {
                if (_showApplicationPoolConfiguration == value) return;
                _showApplicationPoolConfiguration = value;
                OnPropertyChanged(nameof(ShowApplicationPoolConfiguration));
            }
        }

        #endregion ShowApplicationPoolConfiguration

        #region IsInstalledInOtherSite/InstalledInOtherSite/ContinueWithNewInstallation

        public bool IsInstalledInAnOtherSite { get; }

        /// <summary>
        /// ContinueWithNewInstallation and UseExistingInstallationFromOtherSite are kept mutually
        /// exclusive. Setting either one to true clears the other, and setting one to false leaves
        /// the other unchanged.
        /// </summary>
        public bool ContinueWithNewInstallation
        {
            get { return _continueWithNewInstallation; }
            set
            {
                if (_continueWithNewInstallation == value) return;
                _continueWithNewInstallation = value;
                OnPropertyChanged(nameof(ContinueWithNewInstallation));
                // The nested setter call receives false, so it does not call back into this
                // setter.
                if (value && UseExistingInstallationFromOtherSite)
                    UseExistingInstallationFromOtherSite = false;
            }
        }

        public bool UseExistingInstallationFromOtherSite
        {
            get { return _useExistingInstallationFromOtherSite; }
            set
            {
                if (_useExistingInstallationFromOtherSite == value) return;
                _useExistingInstallationFromOtherSite = value;
                OnPropertyChanged(nameof(UseExistingInstallationFromOtherSite));
                if (value && ContinueWithNewInstallation)
                    ContinueWithNewInstallation = false;
            }
        }

        public IisSiteViewModel InstalledInOtherSite
        {
            get { return _installedInOtherSite; }
            set
            {
                if (Equals(_installedInOtherSite, value)) return;
                _installedInOtherSite = value;
                OnPropertyChanged(nameof(InstalledInOtherSite));
            }
        }

        public List<IisSiteViewModel> InstalledInOtherSites { get; }

        #endregion

        #region Private functions

        string ReplaceParameters(string value)
        {
            // Null in gives null out. Normalising runs before substitution: surrounding spaces are
            // removed, runs of backslashes or slashes are collapsed, and leading or trailing
            // separators are stripped. For example, " \Apps\\{Site.Name}\ " becomes
            // Apps\{Site.Name}.
            if (value == null) return null;
            value = value
                .Trim().ReplaceRepeatedly(@"\\", @"\").Trim(new[] { '\\' }).Trim()
                .ReplaceRepeatedly(@"//", @"/").Trim(new[] { '/' });
            // Placeholders are filled only after trimming, so inserted values such as a full
            // {Site.Directory} path keep their own separators. Without a Site, the site
            // placeholders stay as literal text. With the site Default Web Site, Apps\{Site.Name}
            // yields Apps\Default Web Site.
            if (Site != null)
            {
                value = value.Replace("{Site.Name}", Site.Name.Trim());
                value = value.Replace("{Site.SafeName}", Site.Name.Remove(" ").Remove(Path.GetInvalidPathChars()));
                value = value.Replace("{Site.Directory}", Site.PhysicalPath);
            }
            if (ApplicationPath != null)
            {
                // The application path is inserted in the form returned by CleanupApplicationPath,
                // not as typed.
                value = value.Replace("{Application.Path}", ApplicationPath.CleanupApplicationPath());
            }
            return value.Trim();
        }

        #endregion Private functions

        #region ApplicationPoolConfigurationViewModel class

        /// <summary>
        /// Holds the pool runtime settings, with the enum-based ones stored as strings and each
        /// property raising its own change notification. The list properties supply the choices for
        /// those string settings.
        /// </summary>
        public class ApplicationPoolConfigurationViewModel : ControlViewModelBase
        {
            #region Private members

            string _netClrVersion;
            bool _enable32BitApplications;
            string _managedPipelineMode;
            string _identity;
            bool _rapidFailProtectionEnabled;

            #endregion Private members

            #region Ctor

            public ApplicationPoolConfigurationViewModel(ViewModelBase parent)
                : base(parent)
            {
            }

            #endregion Ctor

            #region NetClrVersion

            public string NetClrVersion
            {
                get { return _netClrVersion; }
                set
                {
                    if (string.Equals(_netClrVersion, value, StringComparison.Ordinal)) return;
                    _netClrVersion = value;
                    OnPropertyChanged(nameof(NetClrVersion));
                }
            }

            #endregion NetClrVersion

            #region Enable32BitApplications

            public bool Enable32BitApplications
            {
                get { return _enable32BitApplications; }
                set
                {
                    if (_enable32BitApplications == value) return;
                    _enable32BitApplications = value;
                    OnPropertyChanged(nameof(Enable32BitApplications));
                }
            }

            #endregion Enable32BitApplications

            #region ManagedPipelineMode

            public string ManagedPipelineMode
            {
                get { return _managedPipelineMode; }
                set
                {
                    if (string.Equals(_managedPipelineMode, value, StringComparison.Ordinal)) return;
                    _managedPipelineMode = value;
                    OnPropertyChanged(nameof(ManagedPipelineMode));
                }
            }

            #endregion ManagedPipelineMode

            #region Identity

            public string Identity
            {
                get { return _identity; }
                set
                {
                    if (string.Equals(_identity, value, StringComparison.Ordinal)) return;
                    _identity = value;
                    OnPropertyChanged(nameof(Identity));
                }
            }

            #endregion Identity

            #region RapidFailProtectionEnabled

            public bool RapidFailProtectionEnabled
            {
                get { return _rapidFailProtectionEnabled; }
                set
                {
                    if (_rapidFailProtectionEnabled == value) return;
                    _rapidFailProtectionEnabled = value;
                    OnPropertyChanged(nameof(RapidFailProtectionEnabled));
                }
            }

            #endregion RapidFailProtectionEnabled

            #region Lists

            /// <summary>
            /// Each list is built again on every read of the property.
            /// </summary>
            public List<EnumItem> NetClrVersions => EnumItem.GetList<Brisania.Licensing.Common.Models.Constants.AppPoolNetClrVersion>(true);

            public List<EnumItem> ManagedPipelineModes => EnumItem.GetList<Brisania.Licensing.Common.Models.Constants.AppPoolManagedPipelineMode>(true);

            public List<EnumItem> Identities => EnumItem.GetList<Brisania.Licensing.Common.Models.Constants.AppPoolIdentity>(true);

            #endregion Lists
        }

        #endregion ApplicationPoolConfigurationViewModel class
    }
}
