/*
 * Holds the main window's view-model state: bindable properties that notify only on real changes,
 * the hosted sub-screen in ControlViewModel, and routing of MessageBus posts to the status bar and
 * error list. Loaded resets Installations and calls Initialize, and Closing asks for confirmation
 * while any installation is updating. Changing Beta or Master re-checks every installation for
 * available updates, and turning Master on also clears Beta.
 */
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using BrisaNia_InfrastructureWPF.Windows;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Utils;
using Brisania.Licensing.Common.Utils.Exceptions;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Controls.Product;
using GalbeLia.Constants;
using GalbeLia.Controls.Settings;
using GalbeLia.Helper;
using GalbeLia.Infrastructure;
using BrisaNia_Infrastructure;

using StringBuilder = System.Text.StringBuilder;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace GalbeLia
{
    [System.ComponentModel.Description("BrisaNia Updater")]
    public partial class MainWindowViewModel : WindowViewModelBase
    {
        public const string ProductName = "BrisaNia Updater";
        /// <summary>
        /// Identifies the updater itself to the downloader and names its temp update folder.
        /// </summary>
        public const string ProductCode = "ClientUpdater";

        private ObservableCollection<string> _Errors;
        private bool _ServerAvailable;
        private string _MachineSerial;
        private string _RootDirectory;
        private string _MachineName;
        private string _Username;
        private bool _HasActiveLicense;
        private bool _IsUpdatingAll;
        private ObservableCollection<ProductViewModel> _Installations;
        private ObservableCollection<IisSiteManagerViewModel> _SiteInstallations;
        private IMainWindowControlViewModel _controlViewModel;
        private bool _beta;
        private bool _master;
        /// <summary>
        /// Null unless RefreshIis finds a server installation with IIS products; code that uses it
        /// checks for null or passes it on.
        /// </summary>
        private IisViewModel _iis;
        private string _messageBusText;
        private Brush _messageBusBackground;
        private Brush _messageBusForeground;
        public ObservableCollection<string> Errors
        {
            get
            {
                return _Errors;
            }
            set
            {
                // Also notifies ClearErrorsCommand so bindings re-read that command along with the
                // new collection.
                if (Equals(_Errors, value)) { return; }
                _Errors = value;
                this.OnPropertyChanged(nameof(ClearErrorsCommand));
                this.OnPropertyChanged(nameof(Errors));
            }
        }
        public System.Windows.Input.ICommand ClearErrorsCommand => NewCommand(ClearErrorsCommand_Execute, nameof(ClearErrorsCommand));
        /// <summary>
        /// Replaces the collection instead of clearing it. The new instance must therefore be
        /// hooked to CollectionChanged again for item changes to notify Errors.
        /// </summary>
        private void ClearErrorsCommand_Execute(object obj)
        {
            this.Errors = null;
            this.Errors = new System.Collections.ObjectModel.ObservableCollection<string>();
            this.Errors.CollectionChanged += Errors_CollectionChanged;
        }

        /// <summary>
        /// Raises a change of Errors itself on each item change, so bindings to the property
        /// re-evaluate.
        /// </summary>
        private void Errors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Errors));
        }

        /// <summary>
        /// Raised directly by InitializeLicense or at the end of UpdateProducts; batch command-line
        /// modes close the window on it.
        /// </summary>
        public event EventHandler StartupCompleted;

        public bool PatCodeNotEmpty => !string.IsNullOrEmpty(LicenseSetting.GetPat());
        /// <summary>
        /// Recomputed on every read. A server installation under a debugger gives ProductName
        /// followed by " [SERVER] (DEBUGGING)".
        /// </summary>
        public override string ScreenTitle => ProductName + (LicenseSetting.GetIsServerInstallation() == true ? " [SERVER]" : "") + (Debugger.IsAttached ? " (DEBUGGING)" : "");
        public bool ServerAvailable
        {
            get { return _ServerAvailable; }
            set
            {
                if (_ServerAvailable == value) { return; }
                _ServerAvailable = value; OnPropertyChanged(nameof(ServerAvailable));
            }
        }
        public string MachineSerial
        {
            get { return _MachineSerial; }
            set
            {
                if (string.Equals(_MachineSerial, value, StringComparison.Ordinal)) { return; }
                _MachineSerial = value; OnPropertyChanged(nameof(MachineSerial));
            }
        }
        public string RootDirectory
        {
            get { return _RootDirectory; }
            set
            {
                if (string.Equals(_RootDirectory, value, StringComparison.Ordinal)) { return; }
                _RootDirectory = value; OnPropertyChanged(nameof(RootDirectory));
            }
        }
        public string MachineName
        {
            get { return _MachineName; }
            set
            {
                if (string.Equals(_MachineName, value, StringComparison.Ordinal)) { return; }
                _MachineName = value; OnPropertyChanged(nameof(MachineName));
            }
        }
        public string Username
        {
            get { return _Username; }
            set
            {
                if (string.Equals(_Username, value, StringComparison.Ordinal)) { return; }
                _Username = value; OnPropertyChanged(nameof(Username));
            }
        }
        public bool Master
        {
            get => _master;
            set
            {
                if (_master == value)
                {
                    return;
                }
                _master = value;

                base.OnPropertyChanged(nameof(Master));

                // Clears Beta through the field rather than its setter, so Beta's own round of
                // update checks is skipped and only this setter's round runs.
                if (value)
                {
                    _beta = false;
                    base.OnPropertyChanged(nameof(Beta));
                }

                // Installations is null until Loaded sets it, so a toggle before then skips the
                // checks.
                if (Installations != null)
                {
                    foreach (var installation in Installations)
                    {
                        installation.CheckUpdateAvailableAsync();
                    }
                }
            }
        }
        public bool Beta
        {
            get => _beta;
            set
            {
                // Unlike Master, turning Beta on does not clear the other flag.
                if (_beta == value) { return; }
                _beta = value;

                base.OnPropertyChanged(nameof(Beta));

                if (Installations != null)
                {
                    foreach (var installation in Installations)
                    {
                        installation.CheckUpdateAvailableAsync();
                    }
                }
            }
        }
        public bool HasActiveLicense
        {
            get { return _HasActiveLicense; }
            set
            {
                if (_HasActiveLicense == value) { return; }
                _HasActiveLicense = value; OnPropertyChanged(nameof(HasActiveLicense));
            }
        }
        public bool IsUpdatingAll
        {
            get { return _IsUpdatingAll; }
            set
            {
                if (_IsUpdatingAll == value) { return; }
                _IsUpdatingAll = value; OnPropertyChanged(nameof(IsUpdatingAll));
            }
        }
        public ObservableCollection<ProductViewModel> Installations
        {
            get
            {
                return _Installations;
            }
            set
            {
                if (Equals(_Installations, value)) { return; }
                // Besides the collection, notifies the pending-steps count and the commands that
                // bindings read.
                _Installations = value;
                OnPropertyChanged(nameof(InstallationsWithPendingInstallationStepsCount));
                this.OnPropertyChanged(nameof(RefreshCommand));
                this.OnPropertyChanged(nameof(InstallSoftwareCommand));
                this.OnPropertyChanged(nameof(UpdateAllCommand));
                this.OnPropertyChanged(nameof(Installations));
            }
        }
        public ObservableCollection<IisSiteManagerViewModel> SiteInstallations
        {
            get
            {
                return _SiteInstallations;
            }
            set
            {
                if (Equals(_SiteInstallations, value)) { return; }
                _SiteInstallations = value;
                OnPropertyChanged(nameof(RefreshCommand));
                OnPropertyChanged(nameof(InstallSoftwareCommand));
                this.OnPropertyChanged(nameof(SiteInstallations));
            }
        }
        /// <summary>
        /// Counts views with pending installation steps and gives 0 while Installations is null.
        /// </summary>
        public int InstallationsWithPendingInstallationStepsCount => Installations?.Count(x => x.InstallationsSteps.HasPendingSteps) ?? 0;
        public IMainWindowControlViewModel ControlViewModel
        {
            get
            {
                return _controlViewModel;
            }
            set
            {
                // Assigning the same instance again does nothing. A new sub-screen has its Closed
                // event hooked to reset this property to null, and then its Initialize is called.
                if (Equals(_controlViewModel, value)) { return; }
                _controlViewModel = value;

                this.OnPropertyChanged(nameof(RefreshCommand));
                base.OnPropertyChanged(nameof(ControlViewModel));

                void ControlViewModel_Closed(object s, EventArgs e) => ControlViewModel = null;
                if (value != null)
                {
                    value.Closed += ControlViewModel_Closed;
                    value.Initialize();
                }
            }
        }
        public MainWindowViewModel()
        {

        }
        /// <summary>
        /// ServerAvailable starts true, so startup contacts the server until the message bus
        /// reports an EndpointNotFoundException.
        /// </summary>
        public MainWindowViewModel(Window window) : base(window)
        {
            this.ServerAvailable = true;
            this.Errors = new System.Collections.ObjectModel.ObservableCollection<string>();
            this.Errors.CollectionChanged += Errors_CollectionChanged;

            MessageBus.OnMessageShow += MessageBus_OnMessageShow;
        }

        public string MessageBusText
        {
            get => _messageBusText;
            set
            {
                if (string.Equals(_messageBusText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _messageBusText = value;
                OnPropertyChanged(nameof(MessageBusText));
            }
        }
        public Brush MessageBusBackground
        {
            get => _messageBusBackground;
            set
            {
                if (Equals(_messageBusBackground, value))
                {
                    return;
                }
                _messageBusBackground = value;
                OnPropertyChanged(nameof(MessageBusBackground));
            }
        }
        public Brush MessageBusForeground
        {
            get => _messageBusForeground;
            set
            {
                if (Equals(_messageBusForeground, value))
                {
                    return;
                }
                _messageBusForeground = value;
                OnPropertyChanged(nameof(MessageBusForeground));
            }
        }

        /// <summary>
        /// Routes MessageBus posts by type. Clear empties the text and Info shows it on green.
        /// Error with an exception goes to Errors, except that cancellations are dropped and an
        /// unreachable endpoint only marks the server unavailable. Error without an exception shows
        /// the text on coral. Warning goes to Errors, and any other type shows the text with the
        /// reset colors.
        /// </summary>
        private void MessageBus_OnMessageShow(MessageType type, Exception ex, string message)
        {
            if (type == MessageType.Clear)
            {
                MessageBusText = null;
                return;
            }

            // Colors are reset before each non-Clear message, so an earlier message's background
            // does not carry over.
            MessageBusBackground = Brushes.Transparent;
            MessageBusForeground = Brushes.Black;

            var Errors = this.Errors;

            switch (type)
            {
                case MessageType.Info:
                    MessageBusText = message;
                    MessageBusBackground = Brushes.LightGreen;
                    break;
                case MessageType.Error:
                    {
                        if (ex != null)
                        {
                            // Cancelled tasks are dropped without logging or text change; the
                            // colors were already reset above.
                            if (ex is System.Threading.Tasks.TaskCanceledException)
                            {
                                return;
                            }

                            // These exception types are shown by their plain message, while any
                            // other exception is logged and shown as a summary.
                            if (ex is ValidationException ||
                                ex is Brisania.Licensing.LicenseServerClient.ServerResultException ||
                                ex is Brisania.Licensing.Common.Utils.Exceptions.InvalidLicenseException)
                            {
                                MessageHelper.ShowMessage(ex.Message, ref Errors);
                                break;
                            }

                            if (ex is System.ServiceModel.EndpointNotFoundException)
                            {
                                this.Log.Error(ex);
                                // Initialize checks this flag and stops startup when it is false.
                                ServerAvailable = false;
                                break;
                            }

                            this.Log.Error(ex);

                            MessageHelper.ShowMessage(ex.Summary(), ref Errors);
                            break;
                        }

                        MessageBusText = message;
                        MessageBusBackground = Brushes.LightCoral;
                        break;
                    }
                case MessageType.Warning:
                    {
                        MessageHelper.ShowMessage(message, ref Errors);
                        break;
                    }
                case MessageType.Custom:
                default:
                    {
                        MessageBusText = message;
                        break;
                    }
            }
        }

        /// <summary>
        /// In console mode each LoadAsync message is echoed to standard output, with a sub-message
        /// appended as "message - subMessage" when present.
        /// </summary>
        protected override void BeforeLoadAsync(string message, string subMessage, string callerMemberName)
        {
            var noWindow = MainArgs.HasKey(MainArgKey.NoWindow);

            if (noWindow)
            {
                if (string.IsNullOrEmpty(subMessage))
                {
                    Console.Out.WriteLine(message);
                }
                else
                {
                    Console.Out.WriteLine("{0} - {1}", message, subMessage);
                }
            }
        }

        protected override void Loaded(object sender, RoutedEventArgs e)
        {
            // Installations is made non-null before Initialize, so Closing and the Beta and Master
            // setters can use it even if initialization fails.
            this.Installations = new ObservableCollection<ProductViewModel>();
            Initialize();
        }
        protected override void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled only when the user declines while an update runs; otherwise it
            // proceeds.
            if (Installations.Any(x => x.IsUpdating))
            {
                if (MessageBox.Show("Software is still being updated, are you sure you want to close?", ScreenTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }
        private void RefreshHasActiveLicense()
        {
            // HasActiveLicense caches LicenseSetting's value, so it must be refreshed after each
            // license change.
            this.HasActiveLicense = LicenseSetting.HasActiveLicense;
        }
    }
}
