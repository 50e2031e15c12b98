// Stand-in for IIS's Microsoft.Web.Administration API (IIS is not available here): sites, applications, virtual directories, bindings and
// application pools are kept in an applicationHost.config file; Start, Stop and Recycle change a state held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem,
        LocalService,
        NetworkService,
        SpecificUser,
        ApplicationPoolIdentity
    }

    public class ServerManager
    {
        /// <summary>
        /// Unlike IIS, which reports the state of a site or pool from the running server, this stub
        /// keeps that state only in this process's memory. It is keyed by full config path, kind
        /// and name, and it is never written to the file, so CommitChanges leaves it out and it is
        /// lost when the process ends.
        /// </summary>
        static readonly Dictionary<string, ObjectState> States = new Dictionary<string, ObjectState>();

        readonly string _path;
        readonly XDocument _document;

        public ServerManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "inetsrv", "config", "applicationHost.config"))
        {
        }

        public ServerManager(string applicationHostConfigurationPath)
        {
            _path = Path.GetFullPath(applicationHostConfigurationPath);
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
            Sites = new SiteCollection(this, _document.Root);
            ApplicationPools = new ApplicationPoolCollection(this, _document.Root);
        }

        public SiteCollection Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        public void CommitChanges()
        {
            _document.Save(_path);
        }

        // The state belongs to the server, not to one ServerManager: every instance on the same file sees it.
        internal ObjectState GetState(string kind, string name, bool autoStart)
        {
            lock (States)
            {
                // A site or pool that was never started or stopped in this process reports Started
                // when its autoStart setting is true (true when the attribute is absent) and
                // Stopped otherwise, whatever state IIS itself would report. A renamed item starts
                // again from this default.
                return States.TryGetValue(_path + "|" + kind + "|" + name, out var state) ? state : autoStart ? ObjectState.Started : ObjectState.Stopped;
            }
        }

        internal ObjectState SetState(string kind, string name, ObjectState state)
        {
            lock (States)
            {
                States[_path + "|" + kind + "|" + name] = state;
            }
            return state;
        }
    }

    public abstract class ConfigurationElement
    {
        internal readonly XElement Element;

        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal string Get(string name, string defaultValue = null, string child = null)
        {
            return (string)(child == null ? Element : Element.Element(child))?.Attribute(name) ?? defaultValue;
        }

        internal void Set(string name, object value, string child = null)
        {
            var element = Element;
            if (child != null)
            {
                element = Element.Element(child);
                if (element == null)
                    Element.Add(element = new XElement(child));
            }
            element.SetAttributeValue(name, value);
        }
    }

    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        readonly XElement _owner;
        readonly string[] _containerPath;
        readonly string _itemName;
        readonly Func<XElement, T> _wrap;

        internal ConfigurationElementCollectionBase(XElement owner, string itemName, Func<XElement, T> wrap, params string[] containerPath)
        {
            _owner = owner;
            _itemName = itemName;
            _wrap = wrap;
            _containerPath = containerPath;
        }

        XElement GetContainer(bool create)
        {
            var container = _owner;
            foreach (var name in _containerPath)
            {
                var child = container.Element(name);
                if (child == null)
                {
                    if (!create) return null;
                    container.Add(child = new XElement(name));
                }
                container = child;
            }
            return container;
        }

        internal T AddElement(params object[] content)
        {
            var element = new XElement(_itemName, content);
            GetContainer(true).Add(element);
            return _wrap(element);
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        public IEnumerator<T> GetEnumerator()
        {
            var container = GetContainer(false);
            var elements = container?.Elements(_itemName) ?? Enumerable.Empty<XElement>();
            return elements.Select(_wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(ServerManager serverManager, XElement configuration)
            : base(configuration, "site", x => new Site(serverManager, x), "system.applicationHost", "sites")
        {
        }
    }

    public class Site : ConfigurationElement
    {
        readonly ServerManager _serverManager;

        internal Site(ServerManager serverManager, XElement element)
            : base(element)
        {
            _serverManager = serverManager;
            Applications = new ApplicationCollection(element);
            Bindings = new BindingCollection(element);
        }

        public string Name => Get("name");

        public ApplicationCollection Applications { get; }

        public BindingCollection Bindings { get; }

        public ObjectState State => _serverManager.GetState("site", Name, bool.Parse(Get("serverAutoStart", "true")));

        public ObjectState Start()
        {
            return _serverManager.SetState("site", Name, ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return _serverManager.SetState("site", Name, ObjectState.Stopped);
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement site)
            : base(site, "application", x => new Application(x))
        {
        }

        public Application Add(string path, string physicalPath)
        {
            return AddElement(new XAttribute("path", path), new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element)
            : base(element)
        {
            VirtualDirectories = new VirtualDirectoryCollection(element);
        }

        public string Path => Get("path");

        // Without its own pool an application takes the one of the nearest applicationDefaults (of its site, then of all sites).
        public string ApplicationPoolName
        {
            get => Get("applicationPool") ?? Element.Ancestors().Select(x => (string)x.Element("applicationDefaults")?.Attribute("applicationPool")).FirstOrDefault(x => x != null);
            set => Set("applicationPool", value);
        }

        public VirtualDirectoryCollection VirtualDirectories { get; }
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement application)
            : base(application, "virtualDirectory", x => new VirtualDirectory(x))
        {
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element)
            : base(element)
        {
        }

        public string Path => Get("path");

        public string PhysicalPath => Get("physicalPath");
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement site)
            : base(site, "binding", x => new Binding(x), "bindings")
        {
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element)
            : base(element)
        {
        }

        public string Protocol => Get("protocol");

        // bindingInformation is "address:port:host" ("*" for any address); other protocols' information gives no end point.
        public IPEndPoint EndPoint
        {
            get
            {
                var information = Get("bindingInformation", string.Empty);
                var endPoint = information.Substring(0, Math.Max(information.LastIndexOf(':'), 0));
                var colon = endPoint.LastIndexOf(':');
                if (colon < 0 || !int.TryParse(endPoint.Substring(colon + 1), out var port)) return null;
                var address = endPoint.Substring(0, colon).Trim('[', ']');
                if (address == "*" || address == string.Empty) return new IPEndPoint(IPAddress.Any, port);
                return IPAddress.TryParse(address, out var ipAddress) ? new IPEndPoint(ipAddress, port) : null;
            }
        }

        public string Host
        {
            get
            {
                var information = Get("bindingInformation", string.Empty);
                return information.Substring(information.LastIndexOf(':') + 1);
            }
        }
    }

    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(ServerManager serverManager, XElement configuration)
            : base(configuration, "add", x => new ApplicationPool(serverManager, x), "system.applicationHost", "applicationPools")
        {
        }

        public ApplicationPool Add(string name)
        {
            return AddElement(new XAttribute("name", name));
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        readonly ServerManager _serverManager;

        internal ApplicationPool(ServerManager serverManager, XElement element)
            : base(element)
        {
            _serverManager = serverManager;
            ProcessModel = new ApplicationPoolProcessModel(element);
            Failure = new ApplicationPoolFailure(element);
        }

        public string Name => Get("name");

        public bool AutoStart
        {
            get => bool.Parse(Get("autoStart", "true"));
            set => Set("autoStart", value);
        }

        public string ManagedRuntimeVersion
        {
            get => Get("managedRuntimeVersion", "v4.0");
            set => Set("managedRuntimeVersion", value);
        }

        public bool Enable32BitAppOnWin64
        {
            get => bool.Parse(Get("enable32BitAppOnWin64", "false"));
            set => Set("enable32BitAppOnWin64", value);
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get => (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), Get("managedPipelineMode", "Integrated"), true);
            set => Set("managedPipelineMode", value);
        }

        public ApplicationPoolProcessModel ProcessModel { get; }

        public ApplicationPoolFailure Failure { get; }

        public ObjectState State => _serverManager.GetState("applicationPool", Name, AutoStart);

        public ObjectState Start()
        {
            return _serverManager.SetState("applicationPool", Name, ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return _serverManager.SetState("applicationPool", Name, ObjectState.Stopped);
        }

        // A recycle replaces the worker process: the pool ends up started.
        public ObjectState Recycle()
        {
            return _serverManager.SetState("applicationPool", Name, ObjectState.Started);
        }
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement applicationPool)
            : base(applicationPool)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get => (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), Get("identityType", "ApplicationPoolIdentity", "processModel"), true);
            set => Set("identityType", value, "processModel");
        }
    }

    public class ApplicationPoolFailure : ConfigurationElement
    {
        internal ApplicationPoolFailure(XElement applicationPool)
            : base(applicationPool)
        {
        }

        public bool RapidFailProtection
        {
            get => bool.Parse(Get("rapidFailProtection", "true", "failure"));
            set => Set("rapidFailProtection", value, "failure");
        }
    }
}
