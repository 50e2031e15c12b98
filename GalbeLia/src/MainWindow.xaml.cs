/*
 * Code-behind of the main window; its constructor only builds the content declared in XAML.
 */
using System.Windows;

namespace GalbeLia
{
    /// <summary>Interaction logic for MainWindow.xaml</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
