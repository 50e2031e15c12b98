// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System;

namespace BrisaNia_InfrastructureWPF.Controls.Infrastructure
{
    public enum MessageType
    {
        Clear,
        Info,
        Warning,
        Error,
        Custom
    }

    /// <summary>Messages and errors of all view models, for the window that shows them.</summary>
    public static class MessageBus
    {
        public static event Action<MessageType, Exception, string> OnMessageShow;

        public static void Show(MessageType type, Exception exception, string message)
        {
            OnMessageShow?.Invoke(type, exception, message);
        }
    }
}
