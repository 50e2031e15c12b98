// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrisaNia_InfrastructureWPF.Windows;

namespace BrisaNia_InfrastructureWPF.Controls.Infrastructure
{
    /// <summary>
    /// Base of the view models: property change, commands cached by name, background loads and error handling.
    /// Errors of commands and loads go to <see cref="HandleException"/>, which passes them to the <see cref="MessageBus"/>.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();
        private Log _log;

        protected ViewModelBase(ViewModelBase parent)
        {
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase Parent { get; }

        public Log Log => _log ?? (_log = new Log(GetType().Name));

        public ILog Logger => Log;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>The command of this name, made once; exceptions of the execute action go to <see cref="HandleException"/>.</summary>
        protected ICommand NewCommand(Action<object> execute, [CallerMemberName] string name = null)
        {
            if (!_commands.TryGetValue(name, out var command))
            {
                command = new RelayCommand(parameter =>
                {
                    try
                    {
                        execute(parameter);
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                });
                _commands[name] = command;
            }
            return command;
        }

        /// <summary>The nearest view model of type T up the parents.</summary>
        public T FindParent<T>() where T : ViewModelBase
        {
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T found)
                {
                    return found;
                }
            }
            return null;
        }

        protected void LoadAsync(Action load, Action action, string msg = null, string subMsg = null, bool canBeCancelled = true, [CallerMemberName] string callerMemberName = null)
        {
            LoadAsync(() =>
            {
                load();
                return true;
            }, result => action(), msg, subMsg, canBeCancelled, callerMemberName);
        }

        /// <summary>
        /// Runs the load on a background thread, then the action with its result on the UI thread.
        /// A load that can be cancelled skips its action when the window has been closed in the meantime.
        /// </summary>
        protected void LoadAsync<T>(Func<T> load, Action<T> action, string msg = null, string subMsg = null, bool canBeCancelled = true, [CallerMemberName] string callerMemberName = null)
        {
            BeforeLoadAsync(msg, subMsg, callerMemberName);
            var dispatcher = Application.Current?.Dispatcher;
            var window = this as WindowViewModelBase ?? FindParent<WindowViewModelBase>();
            Task.Run(load).ContinueWith(task =>
            {
                void Complete()
                {
                    try
                    {
                        if (task.IsFaulted)
                        {
                            HandleException(task.Exception.InnerException);
                        }
                        else if (!canBeCancelled || window == null || !window.IsClosed)
                        {
                            action(task.Result);
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                }

                if (dispatcher != null)
                {
                    dispatcher.BeginInvoke((Action)Complete);
                }
                else
                {
                    Complete();
                }
            });
        }

        /// <summary>Called before each load with its message; passed up to the parent by default.</summary>
        protected virtual void BeforeLoadAsync(string message, string subMessage, string callerMemberName)
        {
            Parent?.BeforeLoadAsync(message, subMessage, callerMemberName);
        }

        /// <summary>Sends the exception to the message bus; a cancelled operation is no error.</summary>
        protected virtual void HandleException(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            MessageBus.Show(MessageType.Error, exception, exception.Message);
        }

        private class RelayCommand : ICommand
        {
            private readonly Action<object> _execute;

            public RelayCommand(Action<object> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _execute(parameter);
            }
        }
    }
}
