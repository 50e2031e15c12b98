// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace BrisaNia_InfrastructureWPF.MessageBoxWpf
{
    public interface IMessageBoxWpfButton
    {
        string Text { get; }
    }

    public class MessageBoxWpfButton : IMessageBoxWpfButton
    {
        private MessageBoxWpfButton(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static MessageBoxWpfButton Create(string text)
        {
            return new MessageBoxWpfButton(text);
        }

        public static MessageBoxWpfButton Create(MessageBoxResult result)
        {
            return new MessageBoxWpfButton(result.ToString());
        }
    }

    public static class MessageBox
    {
        /// <summary>Shows the message with the given buttons; returns the chosen button's text, null when closed without one.</summary>
        public static string Show(string message, string caption, MessageBoxImage image, IMessageBoxWpfButton[] buttons)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxImage.Warning:
                    SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxImage.Question:
                    SystemSounds.Question.Play();
                    break;
                case MessageBoxImage.Information:
                    SystemSounds.Asterisk.Play();
                    break;
            }
            return Dialog.Show(caption, () => new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 500 },
                buttons.Select(x => x.Text).ToArray());
        }
    }
}
