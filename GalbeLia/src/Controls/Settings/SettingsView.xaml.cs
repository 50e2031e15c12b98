/*
 * Code-behind of the settings view; its constructor only builds the content declared in XAML.
 */
using System.Windows.Controls;

namespace GalbeLia.Controls.Settings
{
    /// <summary>Interaction logic for SettingsView.xaml</summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
