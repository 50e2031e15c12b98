/*
 * Mirrors one IIS site, looked up by name through a ServerManager factory, into bindable
 * properties: physical path, a URL to open, its applications and whether it is started. Refresh
 * reads all of these in one pass and runs from the constructor. An exception there is logged and
 * sets IsInvalid instead of leaving the constructor. The restart command stops and starts the site
 * and then re-reads only its state, and the open command launches the chosen URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Helper;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Microsoft.Web.Administration;

namespace GalbeLia.Controls.IisSiteManager
{
    public class IisSiteViewModel : ControlViewModelBase
    {
        #region Private members

        string _physicalPath;
        string _url;
        List<IisApplicationViewModel> _applications;
        readonly IisViewModel _iis;
        readonly Func<ServerManager> _getServerManager;
        ObjectState _state;

        #endregion Private members

        #region Ctor

        public IisSiteViewModel(IisViewModel iis, System.Func<ServerManager> getServerManager, string name)
            : base(iis)
        {
            _iis = iis;
            _getServerManager = getServerManager;
            Name = name;
            try
            {
                Refresh();
            }
            catch (Exception exc)
            {
                IsInvalid = true;
                Log.Error(exc, "Failed to load IIS data for site: {0}", Name);
            }
        }

        #endregion Ctor

        public string Name { get; }

        #region PhysicalPath

        public string PhysicalPath
        {
            get { return _physicalPath; }
            private set
            {
                if (string.Equals(_physicalPath, value, StringComparison.Ordinal)) return;
                _physicalPath = value;
                OnPropertyChanged(nameof(PhysicalPath));
            }
        }

        #endregion PhysicalPath

        #region Url

        public string Url
        {
            get { return _url; }
            private set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal)) return;
                _url = value;
                // OpenUrlCommand is announced as well, so controls bound to it read it again after
                // the URL changes.
                OnPropertyChanged(nameof(OpenUrlCommand));
                OnPropertyChanged(nameof(Url));
            }
        }

        #endregion Url

        #region Applications

        public List<IisApplicationViewModel> Applications
        {
            get { return _applications; }
            private set
            {
                if (Equals(_applications, value)) return;
                _applications = value;
                OnPropertyChanged(nameof(Applications));
            }
        }

        #endregion Applications

        #region State

        public bool IsStarted => _state == ObjectState.Started;

        #endregion State

        public bool IsInvalid { get; }

        public void Refresh()
        {
            // Without a server manager factory nothing is read, and every property keeps its
            // default.
            if (_getServerManager == null) return;
            var site = _getServerManager.Invoke().GetSite(Name);
            PhysicalPath = site.GetPhysicalPath();
            Url = FindBestUrl(site.Bindings);
            RefreshApplications(site);
            RefreshState(site);
        }

        private void RefreshApplications(Site site)
        {
            // A new list is built on every refresh, so the reference check in the setter passes
            // and listeners are notified each time.
            Applications = site.Applications.Select(x => new IisApplicationViewModel(_iis, this, x)).ToList();
        }

        private void RefreshState(Site site)
        {
            _state = site.State;
            OnPropertyChanged(nameof(IsStarted));
        }

        private string FindBestUrl(BindingCollection bindings)
        {
            // Prefers a binding on port 443, then one on port 80. Other bindings, and bindings
            // without an endpoint, are ignored, which gives null when nothing matches.
            var url = ConvertBindingToUrl(bindings.FirstOrDefault(x => x.EndPoint?.Port == 443));
            url = url ?? ConvertBindingToUrl(bindings.FirstOrDefault(x => x.EndPoint?.Port == 80));
            return url;
        }

        private string ConvertBindingToUrl(Binding binding)
        {
            if (binding == null) return null;
            var builder = new StringBuilder();
            builder.Append(binding.Protocol);
            builder.Append(":");
            if (binding.EndPoint.Port != 443 && binding.EndPoint.Port != 80)
            {
                builder.Append(binding.EndPoint.Port);
            }
            builder.Append("//");
            if (string.IsNullOrEmpty(binding.Host))
                builder.Append("localhost");
            else
                builder.Append(binding.Host);
            return builder.ToString();
        }

        #region RestartCommand

        public ICommand RestartCommand => NewCommand(RestartCommand_Execute);

        void RestartCommand_Execute(object obj)
        {
            // The Site object is fetched here and used by both delegates, so RefreshState reads
            // the state of the same object that was stopped and started. The 200 ms pause
            // separates the stop from the start.
            var sm = _getServerManager.Invoke();
            var site = sm.GetSite(Name);
            this.LoadAsync(() =>
            {
                site.Stop();
                Thread.Sleep(200);
                site.Start();
            }, () => RefreshState(site));
        }

        #endregion RestartCommand

        #region OpenIisUrlCommand

        public ICommand OpenUrlCommand => NewCommand(OpenUrlCommand_Execute);

        void OpenUrlCommand_Execute(object obj)
        {
            // Nothing happens when neither a port 443 nor a port 80 binding was found.
            if (Url != null)
                Process.Start(Url);
        }

        #endregion OpenIisUrlCommand
    }
}
