// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrisaNia_InfrastructureWPF
{
    /// <summary>A plain modal dialog, built on the UI thread: the content above a row of buttons; returns the clicked button's text.</summary>
    internal static class Dialog
    {
        public static string Show(string caption, Func<UIElement> createContent, params string[] buttons)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(caption, createContent, buttons));
            }

            string clicked = null;
            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var text in buttons)
            {
                var button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(5, 10, 0, 0), IsDefault = text == buttons[0] };
                button.Click += (s, e) =>
                {
                    clicked = text;
                    window.Close();
                };
                buttonPanel.Children.Add(button);
            }
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(createContent());
            panel.Children.Add(buttonPanel);
            window.Content = panel;
            window.ShowDialog();
            return clicked;
        }
    }
}
