// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System.Windows.Controls;

namespace BrisaNia_InfrastructureWPF.Windows
{
    public static class InputBox
    {
        /// <summary>Asks for one text; null when cancelled.</summary>
        public static string GetValue(string caption)
        {
            TextBox textBox = null;
            return Dialog.Show(caption, () =>
            {
                textBox = new TextBox { MinWidth = 300 };
                var panel = new StackPanel();
                panel.Children.Add(new TextBlock { Text = caption });
                panel.Children.Add(textBox);
                textBox.Loaded += (s, e) => textBox.Focus();
                return panel;
            }, "OK", "Cancel") == "OK" ? textBox.Text : null;
        }
    }
}
