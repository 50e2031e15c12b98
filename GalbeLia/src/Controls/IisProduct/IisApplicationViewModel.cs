/*
 * Wraps one IIS application for display, taking its pool, path and physical folder from the
 * server-manager Application and linking its URL to its site, with a command that opens that URL.
 */
using GalbeLia.Controls.IisSiteManager;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Microsoft.Web.Administration;

namespace GalbeLia.Controls.IisProduct {
    public class IisApplicationViewModel : ControlViewModelBase {
        public IisApplicationViewModel(IisViewModel iis, IisSiteViewModel site, Application application) : base(site) {
            Site = site;
            ApplicationPoolName = application.ApplicationPoolName;
            // Null when no pool has that name; SingleOrDefault throws if two pools share the name.
            ApplicationPool = iis.ApplicationPools.SingleOrDefault(pool => pool.Name == application.ApplicationPoolName);
            Path = application.Path;
            // The physical folder comes from the virtual directory mapped to "/" and is null when
            // there is none.
            PhysicalPath = application.VirtualDirectories.SingleOrDefault(x => x.Path == "/")?.PhysicalPath;
            Url = site.Url == null ? null : (site.Url + Path).Trim('/').EmptyAsNull();
        }

        public IisSiteViewModel Site { get; }

        public ICommand OpenUrlCommand {
            get { return NewCommand(OpenUrlCommand_Execute); }
        }

        void OpenUrlCommand_Execute(object obj) {
            // The URL stays null when the site has no URL, so the command does nothing then.
            if (Url != null) {
                Process.Start(Url);
            }
        }

        public IisApplicationPoolViewModel ApplicationPool { get; }

        public string ApplicationPoolName { get; }

        public string Path { get; }

        public string PhysicalPath { get; }

        public string Url { get; }
    }
}
