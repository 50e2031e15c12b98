/*
 * Lets the user pick licensed products, configure them and install them, optionally as
 * applications in an IIS site. Initialize turns license product and module codes into
 * InstallProductViewModel entries and links each entry to the dependencies it needs and to the
 * entries that depend on it. Checking an entry raises Product_PropertyChanged, which recomputes
 * missing dependencies and inherited checks on every entry. InstallCommand runs in two passes: the
 * first builds ProductConfigurations from checked or inherited entries, and the second validates
 * them, creates IIS applications and Installation records, raises InstallationsAdded, runs queued
 * actions and closes. CheckProductCodes may be called before loading finishes; its codes are
 * queued and applied when the list arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Controls.Product;
using GalbeLia.Infrastructure;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using System.Windows;
using System.IO;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Helper;
using Brisania.Licensing.Common.Models.Constants;
using Microsoft.Web.Administration;

namespace GalbeLia.Controls.InstallSoftware
{
  public class InstallSoftwareViewModel : ControlViewModelBase, IMainWindowControlViewModel, IRefresh
  {
    private readonly ICollection<ProductViewModel> _installations;
    private readonly IisViewModel _iis;
    private bool _onlyCheckedProducts;
    private string _filterText;
    private List<ProductConfigurationViewModel> _productConfigurations;
    private string _message;
    private InstallProductViewModel[] _availableProducts;
    private bool _onlyNotInstalledProducts;
    private bool _onlyProductsWhoAreNotADependency;
    private IisSiteViewModel _site;
    /// <summary>
    /// Product Id to product code, filled in Initialize from each licensed product, its parent and
    /// its children; used to turn ParentProductId into ParentProductCode when an Installation is
    /// built.
    /// </summary>
    private readonly Dictionary<int, string> _productCodes = new Dictionary<int, string>();
    /// <summary>
    /// Codes passed to CheckProductCodes before AvailableProducts existed; they are never cleared,
    /// so every completed load, including one started by Refresh, checks them again.
    /// </summary>
    private readonly List<string> _initialCheckedProductCodes = new List<string>();
    /// <summary>
    /// Actions run in registration order after the new installations are saved and announced, just
    /// before the view closes.
    /// </summary>
    private readonly List<Action> _executeAfterInstall = new List<Action>();

    /// <summary>
    /// Site goes through its property setter, so a site with an empty name ends up as null.
    /// </summary>
    public InstallSoftwareViewModel(ViewModelBase parent, ICollection<ProductViewModel> installations, IisViewModel iis, IisSiteViewModel site = null)
      : base(parent)
    {
      _installations = installations;
      _iis = iis;
      Site = site;
    }

    public event EventHandler Closed;

    private void Close()
    {
      Closed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<InstallationsAddedEventArgs> InstallationsAdded;

    public InstallProductViewModel[] AvailableProducts
    {
      get { return _availableProducts; }
      set
      {
        // Equals on arrays compares references, so any newly built array counts as a change and
        // raises all four notifications.
        if (Equals(_availableProducts, value)) return;
        _availableProducts = value;

        OnPropertyChanged("InstallProductsCount");
        OnPropertyChanged("InstallCommand");
        OnPropertyChanged("AvailableProducts");
        OnPropertyChanged("FilteredAvailableProducts");
      }
    }

    /// <summary>
    /// Counts distinct codes rather than entries, so two entries with the same code count once; a
    /// null list gives 0.
    /// </summary>
    public int InstallProductsCount
    {
      get
      {
        return AvailableProducts?.Where(x => x.IsCheckedOrInheritedFromParent)
          .Select(x => x.Product.Code)
          .Distinct()
          .Count() ?? 0;
      }
    }

    /// <summary>
    /// Installations whose IIS application belongs to the current Site. When Site is null,
    /// installations without an IIS application also match, because both sides of the comparison
    /// are null. Entries read this through a delegate, so they always see the current Site.
    /// </summary>
    private ICollection<ProductViewModel> SiteInstallations
    {
      get
      {
        return _installations.Where(x => x.IisApplication?.Site == Site).ToArray();
      }
    }

    public IisSiteViewModel Site
    {
      get { return _site; }
      set
      {
        if (Equals(_site, value)) return;
        _site = value;

        OnPropertyChanged("SiteInstallations");
        OnPropertyChanged("FilteredAvailableProducts");

        // A site whose name is empty is treated as no site, so the field is reset and the
        // dependent notifications are raised a second time for the null value.
        if (value != null && string.IsNullOrEmpty(value.Name))
        {
          _site = null;

          OnPropertyChanged("SiteInstallations");
          OnPropertyChanged("FilteredAvailableProducts");
        }

        OnPropertyChanged("Site");
      }
    }

    public bool OnlyNotInstalledProducts
    {
      get { return _onlyNotInstalledProducts; }
      set
      {
        if (_onlyNotInstalledProducts == value) return;
        _onlyNotInstalledProducts = value;
        OnPropertyChanged("OnlyNotInstalledProducts");
        OnPropertyChanged("FilteredAvailableProducts");
      }
    }

    public bool OnlyProductsWhoAreNotADependency
    {
      get { return _onlyProductsWhoAreNotADependency; }
      set
      {
        if (_onlyProductsWhoAreNotADependency == value) return;
        _onlyProductsWhoAreNotADependency = value;
        OnPropertyChanged("OnlyProductsWhoAreNotADependency");
        OnPropertyChanged("FilteredAvailableProducts");
      }
    }
    public bool OnlyCheckedProducts
    {
      get { return _onlyCheckedProducts; }
      set
      {
        if (_onlyCheckedProducts == value) return;
        _onlyCheckedProducts = value;

        OnPropertyChanged("FilteredAvailableProducts");
        OnPropertyChanged("OnlyCheckedProducts");
      }
    }

    public string FilterText
    {
      get { return _filterText; }
      set
      {
        if (string.Equals(_filterText, value)) return;
        _filterText = value;
        OnPropertyChanged("FilterText");
        OnPropertyChanged("FilteredAvailableProducts");
      }
    }

    private bool _showFilter = true;

    public bool ShowFilter
    {
      get { return _showFilter; }
      set
      {
        if (_showFilter == value) return;
        _showFilter = value;
        OnPropertyChanged("ShowFilter");
      }
    }

    /// <summary>
    /// Rebuilt on every read. Every filter except OnlyCheckedProducts keeps entries the user
    /// checked, so a checked product never drops out of view while other filters are on;
    /// inherited-only entries get no such protection.
    /// </summary>
    public ObservableCollection<InstallProductViewModel> FilteredAvailableProducts
    {
      get
      {
        if (AvailableProducts == null)
        {
          return null;
        }

        var availableProducts = AvailableProducts.AsQueryable();

        if (OnlyNotInstalledProducts)
        {
          availableProducts = availableProducts.Where(x => x.IsChecked || !x.ProductIsInstalledInSite);
        }

        // Without a site, products that have a default IIS application path are hidden.
        if (Site == null)
        {
          availableProducts = availableProducts.Where(x => x.IsChecked || !x.IsIisApplication);
        }

        if (OnlyProductsWhoAreNotADependency)
        {
          availableProducts = availableProducts.Where(x => x.IsChecked || !x.HasParents);
        }

        if (OnlyCheckedProducts)
        {
          availableProducts = availableProducts.Where(x => x.IsChecked);
        }

        // Matching ignores case because both the filter and the fields are lowered. It matches on
        // product name or code, and a null name counts as empty, so "ab" matches the code "XAB1".
        if (!string.IsNullOrEmpty(_filterText))
        {
          var filter = _filterText.ToLower();
          availableProducts = availableProducts.Where(x => x.IsChecked || ((x.Product.Product ?? string.Empty).ToLower().Contains(filter) || x.Product.Code.ToLower().Contains(filter)));
        }

        availableProducts = availableProducts.OrderBy(x => x.Product.Product);

        return availableProducts.ToObservableCollection();
      }
    }

    /// <summary>
    /// A non-null list means the configuration step is showing. BackCommand sets it to null to
    /// return to selection, and InstallCommand_Execute branches on it.
    /// </summary>
    public List<ProductConfigurationViewModel> ProductConfigurations
    {
      get { return _productConfigurations; }
      set
      {
        if (Equals(_productConfigurations, value)) return;
        _productConfigurations = value;
        OnPropertyChanged("InstallCommand");
        OnPropertyChanged("ProductConfigurations");
      }
    }

    public string Message
    {
      get { return _message; }
      set
      {
        if (string.Equals(_message, value)) return;
        _message = value;
        OnPropertyChanged("Message");
      }
    }

    public ICommand BackCommand
    {
      get { return NewCommand(BackCommand_Execute, "BackCommand"); }
    }

    private void BackCommand_Execute(object obj)
    {
      ProductConfigurations = null;
    }

    public ICommand CancelCommand
    {
      get { return NewCommand(CancelCommand_Execute, "CancelCommand"); }
    }

    private void CancelCommand_Execute(object obj)
    {
      Close();
    }

    /// <summary>
    /// The first delegate builds the entries and their dependency links; the second publishes them,
    /// subscribes to their changes and applies the queued codes.
    /// </summary>
    public void Initialize()
    {
      LoadAsync(() =>
      {
        var products = new List<manager_product>();

        var licenseProducts = LicenseSetting.GetLicenseProducts();
        var licenseModules = LicenseSetting.GetLicenseModules();

        // With neither license products nor modules, the list stays empty and AvailableProducts
        // becomes null.
        if (licenseProducts != null || licenseModules != null)
        {
          var productCodes = new List<string>();

          if (licenseModules != null)
          {
            productCodes.AddRange(licenseModules.Select(x => x.ProductCode));
          }

          if (licenseProducts != null)
          {
            productCodes.AddRange(licenseProducts.Select(x => x.ProductCode));
          }

          foreach (var productCode in productCodes.Distinct())
          {
            // Skips codes already added, for example a child that an earlier product's expansion
            // already placed in the list.
            if (!products.Any(x => x.Code == productCode))
            {
              var productInfo = Licensing.GetProduct(productCode);

              if (productInfo.Product != null)
              {
                _productCodes.Set(productInfo.Product.Id, productInfo.Product.Code);

                if (productInfo.Parent != null)
                {
                  _productCodes.Set(productInfo.Parent.Id, productInfo.Parent.Code);
                }

                if (productInfo.Children != null)
                {
                  foreach (var child in productInfo.Children)
                  {
                    _productCodes.Set(child.Id, child.Code);
                  }
                }

                // A product with children is offered as its children rather than itself. A product
                // with children A and B yields entries A and B; a product with no children yields
                // itself.
                foreach (var child in productInfo.Children != null && productInfo.Children.Any() ? productInfo.Children : new[] { productInfo.Product })
                {
                  // A product without AllowOtherDefaultDirectory is offered only while no
                  // installation of its code exists; the others can be installed again.
                  if (!child.AllowOtherDefaultDirectory)
                  {
                    var alreadyInstalled = LicenseSetting.GetInstallations().Any(x => x.ProductCode == child.Code);

                    if (!alreadyInstalled)
                    {
                      products.Add(child);
                    }
                  }
                  else
                  {
                    products.Add(child);
                  }
                }
              }
            }
          }
        }

        // The main window's own product code is never offered. Each entry gets a delegate to
        // SiteInstallations instead of a snapshot.
        var availableProducts = products
          .Where(x => x.Code != MainWindowViewModel.ProductCode)
          .Select(x => new InstallProductViewModel(this, x, () => SiteInstallations))
          .ToArray();

        // Maps each dependency code to the distinct Ids of the available products that require it.
        // If products with Ids 1 and 2 both list dependency "D", the map holds "D" → [1, 2].
        var childProducts = availableProducts
          .SelectMany(x => Licensing.GetProduct(x.Product.Code).ProductDependencyCodes.Select(dependency => new { ParentId = x.Product.Id, ChildCode = dependency }))
          .GroupBy(x => x.ChildCode, x => x)
          .ToDictionary(x => x.Key, g => g.Select(x => x.ParentId).Distinct().ToList());

        foreach (var availableProduct in availableProducts)
        {
          var dependencyCodes = Licensing.GetProduct(availableProduct.Product.Code).ProductDependencyCodes;

          // Only dependencies that are themselves available entries become offspring; codes
          // outside the list are dropped.
          availableProduct.OffspringProductDependencies = availableProducts
            .Where(x => dependencyCodes.Contains(x.Product.Code))
            .ToArray();

          // Entries that no available product depends on keep a null ParentProductDependencies,
          // which makes HasParents and InheritedFromParent false.
          if (childProducts.ContainsKey(availableProduct.Product.Code))
          {
            var parentIds = childProducts[availableProduct.Product.Code];

            availableProduct.ParentProductDependencies = availableProducts
              .Where(x => parentIds.Contains(x.Product.Id)).ToArray();
          }
        }

        return availableProducts;
      }, result =>
      {
        // An empty result is stored as null, so FilteredAvailableProducts returns null and
        // InstallProductsCount returns 0.
        AvailableProducts = result.Any() ? result : null;

        if (AvailableProducts != null)
        {
          foreach (var product in AvailableProducts)
          {
            // Every IsChecked change on an entry must re-evaluate the dependency state of all
            // entries.
            product.PropertyChanged += Product_PropertyChanged;
          }

          CheckProductCodesInAvailableProducts(_initialCheckedProductCodes);
        }
      },
        msg: "Refreshing...",
        canBeCancelled: false);
    }

    /// <summary>
    /// Builds new entries, so manual checks are lost; only the codes queued through
    /// CheckProductCodes are checked again.
    /// </summary>
    public void Refresh()
    {
      Initialize();
    }

    /// <summary>
    /// Before the first load completes AvailableProducts is null, so the codes are queued for the
    /// load callback instead.
    /// </summary>
    public void CheckProductCodes(string[] productCodes)
    {
      if (AvailableProducts != null)
      {
        CheckProductCodesInAvailableProducts(productCodes);
      }
      else
      {
        _initialCheckedProductCodes.AddRange(productCodes);
      }
    }

    public void ExecuteAfterInstall(Action action)
    {
      _executeAfterInstall.Add(action);
    }

    /// <summary>
    /// Duplicate input codes are collapsed, and codes with no matching entry are ignored.
    /// </summary>
    private void CheckProductCodesInAvailableProducts(ICollection<string> productCodes)
    {
      foreach (var productCode in productCodes.Distinct())
      {
        var availableProduct = AvailableProducts.SingleOrDefault(x => x.Product.Code == productCode);

        if (availableProduct != null)
        {
          availableProduct.IsChecked = true;
        }
      }
    }

    /// <summary>
    /// Sites other than the current one where an installation of this code exists as an IIS
    /// application, without repeats and ordered by name; each configuration receives this list.
    /// </summary>
    private List<IisSiteViewModel> GetOtherSitesWhereApplicationIsInstalled(string productCode)
    {
      return _installations.Where(i => i.ProductCode == productCode &&
                                       i.IisApplication != null &&
                                       i.IisApplication.Site != Site)
                           .Select(x => x.IisApplication.Site)
                           .Distinct()
                           .OrderBy(x => x.Name)
                           .ToList();
    }

    /// <summary>
    /// Only IsChecked matters. Checking one entry can change the inherited state of its
    /// dependencies, so missing dependencies are recomputed for all entries first, and only then
    /// are the inheritance notifications raised on every entry.
    /// </summary>
    private void Product_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName != "IsChecked")
      {
        return;
      }

      OnPropertyChanged("FilteredAvailableProducts");

      foreach (var product in AvailableProducts)
      {
        product.RefreshMissingProductDependencies(Site);
      }

      foreach (var product in AvailableProducts)
      {
        product.RefreshParentIsChecked();
      }

      OnPropertyChanged("InstallProductsCount");
    }

    public ICommand InstallCommand
    {
      get { return NewCommand(InstallCommand_Execute, "InstallCommand"); }
    }

    private void InstallCommand_Execute(object obj)
    {
      if (ProductConfigurations == null)
      {
        // First pass: one configuration for each entry checked or inherited. An entry that is
        // unchecked but inherited is flagged as selected only as a dependency; checking A whose
        // dependency B is not in the site yields configurations for both, with B flagged.
        ProductConfigurations = AvailableProducts?.Where(x => x.IsCheckedOrInheritedFromParent).Select(x => new ProductConfigurationViewModel(this, _iis, product: x.Product, site: Site, otherSitesWhereApplicationIsInstalled: GetOtherSitesWhereApplicationIsInstalled(x.Product.Code), productWasOnlySelectedBecauseItIsADependency: !x.IsChecked && x.InheritedFromParent)).ToList();
      }
      else
      {
        // Every configuration found in another site must choose either a new installation or the
        // existing one before installing can go on.
        if (ProductConfigurations.Any(x => x.IsInstalledInAnOtherSite && !x.ContinueWithNewInstallation && !x.UseExistingInstallationFromOtherSite))
        {
          throw new ValidationException("Some missing product dependencies have been found in another site. Please choose which action you wish to take.");
        }

        var missingProductDependenciesInstalledInAnotherSite = ProductConfigurations.Where(x => x.IsInstalledInAnOtherSite && x.UseExistingInstallationFromOtherSite).ToArray();

        // Reusing an existing installation requires a chosen site.
        if (missingProductDependenciesInstalledInAnotherSite.Any(x => x.InstalledInOtherSite == null))
        {
          throw new ValidationException("Please select which site the missing products have been found.");
        }

        LoadAsync(() =>
        {
          if (Site != null)
          {
            // Refreshing first means the application path check below compares against the site's
            // current applications.
            Site.Refresh();

            if (missingProductDependenciesInstalledInAnotherSite.Any())
            {
              foreach (var missingProductDependencyInstalledInAnotherSite in missingProductDependenciesInstalledInAnotherSite)
              {
                // Records the reuse in license settings; RefreshMissingProductDependencies and
                // ProductViewModel.GetMissingProductDependencies consult it, so the product stops
                // counting as missing for this site.
                LicenseSetting.SetSiteApplicationInstalledInOtherSite(Site.Name, missingProductDependencyInstalledInAnotherSite.Product.Code, missingProductDependencyInstalledInAnotherSite.InstalledInOtherSite.Name);
              }
            }
          }

          // Configurations that reuse another site's installation are left out, so only new
          // installations produce Installation records and IIS changes.
          return ProductConfigurations.Where(x => !x.IsInstalledInAnOtherSite || x.ContinueWithNewInstallation)
                                      .Select(productConfiguration =>
          {
            var product = productConfiguration.Product;
            var directory = productConfiguration.ActualInstallationDirectory;

            // A directory is required unless the product allows another default directory.
            if (!product.AllowOtherDefaultDirectory && string.IsNullOrEmpty(directory))
            {
              throw new ValidationException("Product '" + product.Product + "' is missing a directory.");
            }

            var installation = new Installation
            {
              ProductCode = product.Code,
              ProductDescription = product.Product,
              ParentProductCode = product.ParentProductId == null ? null : _productCodes[product.ParentProductId.Value],
              Description = productConfiguration.InstallationDescription,
              Directory = directory,
            };

            // The full path is compared with every existing installation's directory, ignoring
            // case.
            var alreadyInstalled = _installations.FirstOrDefault(x => string.Equals(x.DirectoryFullPath, productConfiguration.InstallationDirectoryFullPath, StringComparison.InvariantCultureIgnoreCase));

            if (alreadyInstalled != null)
            {
              throw new ValidationException("You're trying to install '" + product.Product + "' to a directory that is in use by another installation (" + alreadyInstalled.InstallationDescription +
                                            ").\nDirectory: " + productConfiguration.InstallationDirectoryFullPath +
                                            "\n\nChange the directory or remove the existing installating before continuing.");
            }

            // Both paths go through CleanupApplicationPath before the comparison, so different
            // spellings of the same path still clash.
            if (Site != null &&
                productConfiguration.ApplicationPath != null &&
                Site.Applications.Any(x => string.Equals(x.Path.CleanupApplicationPath(), productConfiguration.ApplicationPath.CleanupApplicationPath())))
            {
              throw new ValidationException("The site '" + Site.Name + "' already has an application installed on the path '" + productConfiguration.ApplicationPath +
                                            "'.\n\nChange the path or remove it in the IIS Manager before continuing.");
            }

            var physicalPath = productConfiguration.InstallationDirectoryFullPath;

            if (Directory.Exists(physicalPath))
            {
              // Any answer except Yes throws OperationCanceledException. No Installation record is
              // saved, because records are added only in the result callback.
              var result = MessageBox.Show("Directory: " + physicalPath + "\n\nDirectory already exists. Would you like to install there anyway?", product.Product, MessageBoxButton.YesNo, MessageBoxImage.Warning);

              if (result != MessageBoxResult.Yes)
              {
                throw new OperationCanceledException();
              }
            }

            // IIS work happens only when the product has an IIS configuration and a site, path and
            // pool name are all set; each such configuration opens its own ServerManager and
            // commits its own changes.
            if (productConfiguration.ProductHasIisConfiguration && productConfiguration.Site != null && !string.IsNullOrWhiteSpace(productConfiguration.ApplicationPath) && !string.IsNullOrWhiteSpace(productConfiguration.ActualApplicationPoolName))
            {
              var serverManager = ServerManagerHelper.GetServerManager();

              InstallProductInIis(serverManager, productConfiguration);

              serverManager.CommitChanges();
            }

            return new { installation, productConfiguration };
          })
                                      .ToList();
        }, installations =>
        {
          // Records are saved first, then the event pairs each installation's Id with the
          // configuration it came from.
          LicenseSetting.AddInstallations(installations.Select(x => x.installation));

          InstallationsAdded?.Invoke(this, new InstallationsAddedEventArgs(installations.Select(x => new NewProductInstallation(x.installation.Id, x.productConfiguration))));

          foreach (var action in _executeAfterInstall)
          {
            action.Invoke();
          }

          Close();
        },
          canBeCancelled: false);
      }
    }

    /// <summary>
    /// An application that already exists at the path is left untouched. Otherwise the pool is
    /// reused by name or created from the configuration's settings, and the new application is
    /// bound to it.
    /// </summary>
    private void InstallProductInIis(ServerManager serverManager, ProductConfigurationViewModel productConfiguration)
    {
      var site = serverManager.GetSite(productConfiguration.Site.Name);
      var path = "/" + productConfiguration.ApplicationPath.CleanupApplicationPath();
      var application = site.FindApplication(path);

      if (application == null)
      {
        var applicationPoolName = productConfiguration.ActualApplicationPoolName;
        var applicationPool = serverManager.FindApplicationPool(applicationPoolName);

        if (applicationPool == null)
        {
          applicationPool = serverManager.ApplicationPools.Add(applicationPoolName);
          applicationPool.AutoStart = true;
          applicationPool.ManagedRuntimeVersion = productConfiguration.ApplicationPoolConfiguration.NetClrVersion.ToEnum<AppPoolNetClrVersion>().ToIisValue();
          applicationPool.Enable32BitAppOnWin64 = productConfiguration.ApplicationPoolConfiguration.Enable32BitApplications;
          applicationPool.ManagedPipelineMode = ConvertToManagedPipelineMode(productConfiguration.ApplicationPoolConfiguration.ManagedPipelineMode.ToEnum<AppPoolManagedPipelineMode>());
          applicationPool.ProcessModel.IdentityType = ConvertToProcessModelIdentityType(productConfiguration.ApplicationPoolConfiguration.Identity.ToEnum<AppPoolIdentity>());
          applicationPool.Failure.RapidFailProtection = productConfiguration.ApplicationPoolConfiguration.RapidFailProtectionEnabled;
        }

        var newApplication = site.Applications.Add(path, physicalPath: productConfiguration.InstallationDirectoryFullPath);

        newApplication.ApplicationPoolName = applicationPool.Name;

        // Builds the parent folder below the site's physical root: "/a/b/c" splits into a, b and
        // c, giving "a/b", which is created. For "/a" the parent is empty and nothing is created.
        var paths = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        var parentPath = string.Join("/", paths.Take(paths.Length - 1));

        if (!string.IsNullOrEmpty(parentPath))
        {
          Directory.CreateDirectory(Path.Combine(site.GetPhysicalPath(), parentPath));
        }
      }
    }

    /// <summary>
    /// Maps the configuration's pipeline mode onto the IIS type; any value other than Integrated or
    /// Classic throws NotSupportedException.
    /// </summary>
    private static ManagedPipelineMode ConvertToManagedPipelineMode(AppPoolManagedPipelineMode pipelineMode)
    {
      switch (pipelineMode)
      {
        case AppPoolManagedPipelineMode.Integrated:
          return ManagedPipelineMode.Integrated;
        case AppPoolManagedPipelineMode.Classic:
          return ManagedPipelineMode.Classic;
        default:
          throw new NotSupportedException($"Value {nameof(AppPoolManagedPipelineMode)}.{pipelineMode} is not supported");
      }
    }

    /// <summary>
    /// Maps the four known identities onto the IIS type; any other value throws
    /// NotSupportedException.
    /// </summary>
    private static ProcessModelIdentityType ConvertToProcessModelIdentityType(AppPoolIdentity identity)
    {
      switch (identity)
      {
        case AppPoolIdentity.ApplicationPoolIdentity:
          return ProcessModelIdentityType.ApplicationPoolIdentity;
        case AppPoolIdentity.LocalService:
          return ProcessModelIdentityType.LocalService;
        case AppPoolIdentity.LocalSystem:
          return ProcessModelIdentityType.LocalSystem;
        case AppPoolIdentity.NetworkService:
          return ProcessModelIdentityType.NetworkService;
        default:
          throw new NotSupportedException($"Value {nameof(AppPoolIdentity)}.{identity} is not supported");
      }
    }

    /// <summary>
    /// Pairs the Id of a saved installation with the configuration that produced it.
    /// </summary>
    public class NewProductInstallation
    {
      public string InstallationId { get; }
      public ProductConfigurationViewModel ProductConfiguration { get; }

      public NewProductInstallation(string installationId, ProductConfigurationViewModel productConfiguration)
      {
        InstallationId = installationId;
        ProductConfiguration = productConfiguration;
      }
    }

    public class InstallationsAddedEventArgs : EventArgs
    {
      public NewProductInstallation[] Installations { get; }

      public InstallationsAddedEventArgs(IEnumerable<NewProductInstallation> installations)
      {
        // Evaluated once here, so the deferred Select passed in is run a single time and the array
        // stays fixed.
        Installations = installations.ToArray();
      }
    }

    /// <summary>
    /// One selectable product. It counts as selected when the user checks it, or when an entry that
    /// depends on it is checked and it is not yet installed in the site.
    /// </summary>
    public class InstallProductViewModel : ControlViewModelBase
    {
      private bool _isChecked;
      private InstallProductViewModel[] _offspringProductDependencies;
      private InstallProductViewModel[] _parentProductDependencies;
      private List<InstallProductViewModel> _missingProductDependencies;
      private readonly Func<ICollection<ProductViewModel>> _siteInstallations;

      public manager_product Product { get; }

      public bool IsChecked
      {
        get { return _isChecked; }
        set
        {
          if (_isChecked == value) return;
          _isChecked = value;
          OnPropertyChanged("IsCheckedOrInheritedFromParent");
          OnPropertyChanged("Tooltip");
          OnPropertyChanged("IsChecked");
        }
      }

      /// <summary>
      /// The setter only writes IsChecked. For an entry that is inherited but unchecked, setting
      /// false leaves IsChecked false and the getter still returns true until the parent is
      /// unchecked.
      /// </summary>
      public bool IsCheckedOrInheritedFromParent
      {
        get { return IsChecked || InheritedFromParent; }
        set
        {
          if (IsCheckedOrInheritedFromParent == value) return;
          IsChecked = value;
          OnPropertyChanged("IsCheckedOrInheritedFromParent");
        }
      }

      public InstallProductViewModel[] OffspringProductDependencies
      {
        get { return _offspringProductDependencies; }
        set
        {
          if (Equals(_offspringProductDependencies, value)) return;
          _offspringProductDependencies = value;
          OnPropertyChanged("OffspringProductDependencies");
        }
      }

      public InstallProductViewModel[] ParentProductDependencies
      {
        get { return _parentProductDependencies; }
        set
        {
          if (Equals(_parentProductDependencies, value)) return;
          _parentProductDependencies = value;
          OnPropertyChanged("ParentIsChecked");
          OnPropertyChanged("InheritedFromParent");
          OnPropertyChanged("IsCheckedOrInheritedFromParent");
          OnPropertyChanged("Tooltip");
          OnPropertyChanged("HasParents");
          OnPropertyChanged("ParentProductDependencies");
        }
      }

      public List<InstallProductViewModel> MissingProductDependencies
      {
        get { return _missingProductDependencies; }
        private set
        {
          if (Equals(_missingProductDependencies, value)) return;
          _missingProductDependencies = value;
          OnPropertyChanged("MissingProductDependencies");
        }
      }

      /// <summary>
      /// A dependency already installed in the site is never inherited.
      /// </summary>
      public bool InheritedFromParent => !ProductIsInstalledInSite && ParentIsChecked;

      /// <summary>
      /// Only a parent's own IsChecked counts, not its inherited state, so inheritance reaches one
      /// level: if A needs B and B needs C, checking A marks B inherited but not C.
      /// </summary>
      private bool ParentIsChecked => ParentProductDependencies != null && ParentProductDependencies.Any(x => x.IsChecked);

      public bool HasParents => ParentProductDependencies != null && ParentProductDependencies.Any();

      public bool IsIisApplication => !string.IsNullOrEmpty(Product.IisDefaultApplicationPath);

      /// <summary>
      /// Calls the delegate on each read, so the result follows the view model's current Site.
      /// </summary>
      public bool ProductIsInstalledInSite => _siteInstallations().Any(x => x.ProductCode == Product.Code);

      public string Tooltip
      {
        get
        {
          var tooltips = new List<string>();

          // Lists the names of the checked parents, sorted; null when the entry is checked itself
          // or not inherited.
          if (!IsChecked && InheritedFromParent)
          {
            tooltips.Add("Inherited from: " + string.Join(", ", ParentProductDependencies.Where(x => x.IsChecked).Select(x => x.Product.Product).OrderBy(x => x)));
          }

          if (tooltips.Any())
          {
            return string.Join(Environment.NewLine, tooltips);
          }

          return null;
        }
      }

      public InstallProductViewModel(ViewModelBase parent, manager_product product, Func<ICollection<ProductViewModel>> siteInstallations)
        : base(parent)
      {
        _siteInstallations = siteInstallations;
        Product = product;
      }

      /// <summary>
      /// An unchecked entry has no missing dependencies. A checked one lists the offspring not
      /// installed in the site, leaving out those recorded as reused from another site when a site
      /// is given. A new list is assigned each time, so the notification always fires.
      /// </summary>
      public void RefreshMissingProductDependencies(IisSiteViewModel site)
      {
        if (!IsChecked)
        {
          MissingProductDependencies = new List<InstallProductViewModel>();
        }
        else
        {
          var siteInstallations = _siteInstallations();
          var missingProductDependencies = OffspringProductDependencies.Where(x =>
          {
            var productNotInstalled = siteInstallations.All(installation => installation.ProductCode != x.Product.Code);

            if (productNotInstalled && site != null && LicenseSetting.GetSiteApplicationInstalledInOtherSite(site.Name, x.Product.Code) != null)
            {
              return false;
            }

            return productNotInstalled;
          })
          .ToList();

          MissingProductDependencies = missingProductDependencies;
        }
      }

      /// <summary>
      /// These values are computed on read, so raising the notifications is enough to refresh them.
      /// </summary>
      public void RefreshParentIsChecked()
      {
        OnPropertyChanged("InheritedFromParent");
        OnPropertyChanged("IsCheckedOrInheritedFromParent");
        OnPropertyChanged("Tooltip");
      }
    }
  }
}
