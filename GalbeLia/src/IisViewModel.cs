/*
 * Mirrors the server's application pools and sites as child view models matched by name. Refresh
 * takes a single ServerManager from the factory and reconciles pools first, then sites. Existing
 * children are refreshed and new names get new children. Children whose names have vanished are
 * removed, and the list is re-sorted by name. RemoveApplication deletes one application from a
 * site, commits the change and then refreshes everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Helper;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Microsoft.Web.Administration;

namespace GalbeLia
{
    public class IisViewModel : ControlViewModelBase
    {
        private List<IisSiteViewModel> _sites;
        private List<IisApplicationPoolViewModel> _applicationPools;

        private readonly Func<ServerManager> _getServerManager;

        public List<IisSiteViewModel> Sites
        {
            get => _sites;
            private set
            {
                // This is a reference comparison. Because each refresh assigns a freshly sorted
                // list, the change notification fires on every refresh.
                if (Equals(_sites, value)) return;
                _sites = value;
                OnPropertyChanged();
            }
        }

        public List<IisApplicationPoolViewModel> ApplicationPools
        {
            get => _applicationPools;
            private set
            {
                if (Equals(_applicationPools, value)) return;
                _applicationPools = value;
                OnPropertyChanged();
            }
        }

        public IisViewModel(MainWindowViewModel parent, Func<ServerManager> getServerManager)
            : base(parent)
        {
            _getServerManager = getServerManager;

            // Both lists must exist before Refresh runs, because reconciliation looks up and adds
            // children in them.
            ApplicationPools = new List<IisApplicationPoolViewModel>();
            Sites = new List<IisSiteViewModel>();

            Refresh();
        }

        public void Refresh()
        {
            var serverManager = _getServerManager();
            RefreshApplicationPools(serverManager);
            RefreshSites(serverManager);
        }

        private void RefreshApplicationPools(ServerManager serverManager)
        {
            var serverAppPools = serverManager.ApplicationPools.ToList();

            foreach (var serverAppPool in serverAppPools)
            {
                // SingleOrDefault would throw if two children shared a name.
                var appPool = ApplicationPools.SingleOrDefault(x => x.Name == serverAppPool.Name);
                if (appPool != null) appPool.Refresh();
                else
                {
                    // A new child gets the factory rather than this manager, and its own
                    // constructor reads the pool's state.
                    appPool = new IisApplicationPoolViewModel(this, _getServerManager, serverAppPool.Name);
                    ApplicationPools.Add(appPool);
                }
            }

            // Drops each child whose name is no longer among the server's pools.
            ApplicationPools.Remove(appPool => serverAppPools.All(serverAppPool => serverAppPool.Name != appPool.Name));
            // Assigning a new sorted list gives the setter a different reference, so bindings are
            // notified.
            ApplicationPools = ApplicationPools.OrderBy(x => x.Name).ToList();
        }

        private void RefreshSites(ServerManager serverManager)
        {
            var serverSites = serverManager.Sites.ToList();

            foreach (var serverSite in serverSites)
            {
                var site = Sites.SingleOrDefault(x => x.Name == serverSite.Name);
                if (site != null) site.Refresh();
                else
                {
                    site = new IisSiteViewModel(this, _getServerManager, serverSite.Name);

                    // Sites flagged invalid are not kept. Since they never join the list, they are
                    // built and checked again on every refresh.
                    if (!site.IsInvalid)
                    {
                        Sites.Add(site);
                    }
                }
            }

            Sites.Remove(site => serverSites.All(serverSite => serverSite.Name != site.Name));
            Sites = Sites.OrderBy(x => x.Name).ToList();
        }

        public void RemoveApplication(string siteName, string applicationPath)
        {
            var serverManager = _getServerManager();
            // If the site or the application is missing, nothing is removed or committed, but
            // Refresh still runs.
            var site = serverManager.FindSite(siteName);
            var application = site?.FindApplication(applicationPath);

            if (application != null)
            {
                site.Applications.Remove(application);
                serverManager.CommitChanges();
            }

            Refresh();
        }
    }
}
