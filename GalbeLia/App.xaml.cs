/*
 * Starts the updater. With the self-update switch, it copies itself into the Updater folder and
 * exits. Otherwise it first tries to update the updater; if that reports a process id, it writes
 * the id as XML to standard output and exits. Only after that does it open the main window, which
 * stays hidden when the no-window switch is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using BrisaNia_Infrastructure;
using BrisaNia_Infrastructure.Serialization;
using GalbeLia.Constants;
using GalbeLia.Helper;

namespace GalbeLia
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The log folder is set before anything can log, and license settings are initialized
            // before any other step.
            LogManager.LogDirectory = DefaultDirectories.GetLog();
            LicenseSettingInitializer.Initialize();

            if (MainArgs.HasKey(MainArgKey.UpdateSelf))
            {
                UpdateSelf();
                Shutdown();
                return;
            }

            int? processId = null;
            // A failed self-update is only logged, so the current version still runs.
            try
            {
                processId = MainWindowViewModel.UpdateClientUpdater();
            }
            catch (Exception ex)
            {
                Log.Error("Self-update failed: {0}", ex.Summary());
            }

            if (processId != null)
            {
                Console.Out.Write(XmlSerialization.SerializeToString(new ClientUpdaterOutput { UpdatedSelf = true, UpdatedProcessId = processId }));
                Shutdown();
                return;
            }

            var window = new MainWindow();
            window.DataContext = new MainWindowViewModel(window);
            // Closing the window ends the application, whether the window is shown or hidden.
            window.Closed += (s, a) => Shutdown();

            if (MainArgs.HasKey(MainArgKey.NoWindow))
            {
                // never shown: the view model starts as when the window is loaded, and closes the window when done
                window.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>Run from the temporary copy: puts its files into the Updater folder once the old process has exited, then starts it again with the other arguments.</summary>
        private static void UpdateSelf()
        {
            var currentProcess = Process.GetCurrentProcess();
            // Blocks with no timeout until every other process with this name has exited, so the
            // copy starts only once no other instance is running.
            foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName).Where(x => x.Id != currentProcess.Id))
            {
                process.WaitForExit();
            }

            var updaterDirectory = Path.Combine(DefaultDirectories.GetRoot(), "Updater");
            Directory2.CopyDirectory(AppDomain.CurrentDomain.BaseDirectory, updaterDirectory, true);
            Log.Debug("Updated self in {0}", updaterDirectory);

            if (!MainArgs.HasKey(MainArgKey.NoRestartSelfAfterUpdate))
            {
                // The restart drops the self-update switch and quotes every non-switch argument,
                // so a value such as My Product stays one argument. Switches pass through
                // unchanged.
                var args = Environment.GetCommandLineArgs().Skip(1)
                    .Where(x => !string.Equals(x, MainArgs.KeyPrefix + MainArgKey.UpdateSelf, StringComparison.OrdinalIgnoreCase))
                    .Select(x => x.StartsWith(MainArgs.KeyPrefix.ToString()) ? x : "\"" + x + "\"");
                Process.Start(Path.Combine(updaterDirectory, Path.GetFileName(Assembly.GetExecutingAssembly().Location)), args.Join(" "));
            }
        }
    }
}
