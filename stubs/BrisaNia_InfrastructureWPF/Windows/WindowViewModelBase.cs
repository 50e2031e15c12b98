// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;

namespace BrisaNia_InfrastructureWPF.Windows
{
    /// <summary>Base of a window's view model: the window's Loaded and Closing go to the overrides, its title is <see cref="ScreenTitle"/> once loaded.</summary>
    public abstract class WindowViewModelBase : ViewModelBase
    {
        private readonly Window _window;

        protected WindowViewModelBase()
            : base(null)
        {
        }

        protected WindowViewModelBase(Window window)
            : base(null)
        {
            _window = window;
            window.DataContext = this;
            window.Loaded += (s, e) =>
            {
                window.Title = ScreenTitle;
                Loaded(s, e);
            };
            window.Closing += Closing;
            window.Closed += (s, e) => IsClosed = true;
        }

        /// <summary>The class's [Description], else its name.</summary>
        public virtual string ScreenTitle => GetType().GetCustomAttribute<DescriptionAttribute>()?.Description ?? GetType().Name;

        public bool IsClosed { get; private set; }

        protected abstract void Loaded(object sender, RoutedEventArgs e);

        protected abstract void Closing(object sender, CancelEventArgs e);

        public void Close()
        {
            _window?.Close();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (_window != null && propertyName == nameof(ScreenTitle))
            {
                _window.Title = ScreenTitle;
            }
        }
    }
}
