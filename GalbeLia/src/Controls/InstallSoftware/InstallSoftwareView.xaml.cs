/*
 * Code-behind that focuses the filter box on load and, when Return is pressed in it, ticks the
 * first product in the view model's filtered list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalbeLia.Controls.InstallSoftware
{
    /// <summary>Interaction logic for InstallSoftwareView.xaml</summary>
    public partial class InstallSoftwareView : UserControl
    {
        public InstallSoftwareView()
        {
            InitializeComponent();
        }

        private void InstallSoftwareView_OnLoaded(object sender, RoutedEventArgs e)
        {
            tbFilter.Focus();
        }

        private void TbFilter_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Assumes the DataContext is an InstallSoftwareViewModel, so any other object here
                // throws.
                var viewModel = (InstallSoftwareViewModel) DataContext;

                var firstProduct = viewModel.FilteredAvailableProducts.FirstOrDefault();

                // An empty filtered list leaves nothing checked, and the key press is not marked
                // handled.
                if (firstProduct != null)
                    firstProduct.IsChecked = true;
            }
        }
    }
}
