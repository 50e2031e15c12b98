/*
 * Shows one IIS site with the product installations that belong to it, and offers actions for the
 * whole site. A factory supplied by the caller builds the product list once and receives this view
 * model. The list is then sorted and watched, so adding or removing a product raises the
 * Applications property again. The update command walks this list, and the install command passes
 * the site to the main window's install flow.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalbeLia.Controls.InstallSoftware;
using GalbeLia.Controls.Product;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;

namespace GalbeLia.Controls.IisSiteManager
{
    public class IisSiteManagerViewModel : ControlViewModelBase
    {
        #region Ctor

        /// <summary>
        /// The factory receives this instance so the products it creates can refer back to it, and
        /// a null factory yields an empty collection. Products are sorted by their IIS application
        /// path, or by InstallationDescription for a product that has no IIS application.
        /// </summary>
        public IisSiteManagerViewModel(MainWindowViewModel parent, IisSiteViewModel site, System.Func<IisSiteManagerViewModel, System.Collections.Generic.IEnumerable<ProductViewModel>> applications)
            : base(parent)
        {
            MainWindow = parent;
            Site = site;
            Applications = applications?.Invoke(this).OrderBy(x => x.IisApplication?.Path ?? x.InstallationDescription).ToObservableCollection() ?? new ObservableCollection<ProductViewModel>();
            Applications.CollectionChanged += Applications_CollectionChanged;
        }

        #endregion Ctor

        public IisSiteViewModel Site { get; }

        public ObservableCollection<ProductViewModel> Applications { get; }

        public MainWindowViewModel MainWindow { get; }

        void Applications_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Applications));
        }

        #region UpdateToLatestCommand

        public ICommand UpdateToLatestCommand { get { return NewCommand(UpdateToLatestCommand_Execute); } }

        void UpdateToLatestCommand_Execute(object obj)
        {
            if (MessageBox.Show($"Are you sure you want to update all applications of the site '{Site.Name}' to the latest available version?", MainWindowViewModel.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // Nothing runs unless the user answers Yes. Beta is read once, so every product in the
            // loop gets the same setting.
            var beta = MainWindow.Beta;
            foreach (var item in Applications)
            {
                item.Update(new ProductViewModel.UpdateProductParameters { UpdateVersionType = Constants.UpdateVersionType.Latest, Beta = beta });
            }
        }

        #endregion UpdateToLatestCommand

        #region InstallSoftwareCommand

        public ICommand InstallSoftwareCommand { get { return NewCommand(InstallSoftwareCommand_Execute); } }

        void InstallSoftwareCommand_Execute(object obj)
        {
            MainWindow.InstallSoftware(Site, vm => { vm.OnlyNotInstalledProducts = true; });
        }

        #endregion InstallSoftwareCommand
    }
}
