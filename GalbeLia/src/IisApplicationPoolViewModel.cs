/*
 * Wraps one IIS application pool, looked up by name, caching its ObjectState so that bound views
 * can read IsStarted. The constructor and Refresh get a ServerManager from the injected factory.
 * Restart, Start and Stop get theirs from ServerManagerHelper.GetServerManager and pass that same
 * manager to RefreshState. RefreshState raises the IsStarted change even when reading the state
 * fails, in which case the previously cached state is kept.
 */
using System;
using System.Windows.Input;
using GalbeLia.Helper;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Microsoft.Web.Administration;

namespace GalbeLia
{
    public class IisApplicationPoolViewModel : ControlViewModelBase
    {
        /// <summary>
        /// Holds the enum's default value until the constructor's Refresh replaces it.
        /// </summary>
        private ObjectState _state;

        public string Name { get; }

        private readonly Func<ServerManager> _getServerManager;

        public bool IsStarted => _state == ObjectState.Started;

        public IisApplicationPoolViewModel(ViewModelBase parent, Func<ServerManager> getServerManager, string name) 
            : base(parent)
        {
            _getServerManager = getServerManager;
            Name = name;
            Refresh();
        }

        public void Refresh()
        {
            var serverManager = _getServerManager();
            RefreshState(serverManager);
        }

        /// <summary>
        /// Each read of the property builds a new command through NewCommand.
        /// </summary>
        public ICommand RestartCommand => NewCommand(RestartCommand_Execute);

        private void RestartCommand_Execute(object obj)
        {
            var serverManager = ServerManagerHelper.GetServerManager();

            // The first delegate changes the pool's state. The second rereads that state, using
            // the same ServerManager that made the change.
            LoadAsync(() =>
            {
                var appPool = serverManager.GetApplicationPool(Name);

                // A stopped pool is started instead of recycled. Any other state, including
                // Starting or Stopping, is recycled.
                if (appPool.State == ObjectState.Stopped)
                    appPool.Start();
                else
                    appPool.Recycle();

                // Pauses briefly so IIS has a moment to act before the state is read again.
                System.Threading.Thread.Sleep(200);
            }, () =>
            {
                RefreshState(serverManager);
            });
        }

        public void Start()
        {
            try
            {
                var serverManager = ServerManagerHelper.GetServerManager();
                var appPool = serverManager.GetApplicationPool(Name);

                // A pool that is already Started or Starting is left alone, so repeated calls do
                // nothing.
                if (appPool.State != ObjectState.Started && appPool.State != ObjectState.Starting)
                {
                    appPool.Start();
                    RefreshState(serverManager);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        public void Stop()
        {
            try
            {
                var serverManager = ServerManagerHelper.GetServerManager();
                var appPool = serverManager.GetApplicationPool(Name);

                // Only Started or Starting pools are stopped. Stopping, Stopped and Unknown pools
                // are left as they are.
                if (appPool.State == ObjectState.Started || appPool.State == ObjectState.Starting)
                {
                    appPool.Stop();
                    RefreshState(serverManager);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void RefreshState(ServerManager serverManager)
        {
            try
            {
                // A pool that no longer exists yields Unknown, which makes IsStarted false.
                _state = serverManager.FindApplicationPool(Name)?.State ?? ObjectState.Unknown;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to get state for applicationpool: {Name}");
                Log.Error(e);
            }
            OnPropertyChanged(nameof(IsStarted));
        }
    }
}
