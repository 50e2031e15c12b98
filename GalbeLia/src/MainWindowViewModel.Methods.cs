/*
 * Drives the main window's startup and bulk updating. Initialize loads machine and license state,
 * creates shortcuts, then chains LoadAsync steps. These steps refresh the license from the server,
 * may prompt for an activation code through the settings screen, run the RevitModules migration,
 * and then act on command-line keys. Those keys can run an installer method, install a product, or
 * update one or all products. UpdateProducts updates matching installations in parallel or one at
 * a time and, when they report back, raises StartupCompleted, which batch modes use to close the
 * window. The remaining methods rebuild Installations and SiteInstallations from LicenseSetting
 * and the optional IIS view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Entities;
using Brisania.Licensing.Common.Client.Infrastructure;
using Brisania.Licensing.Common.Utils;
using GalbeLia.Controls.IisProduct;
using GalbeLia.Controls.IisSiteManager;
using GalbeLia.Controls.Product;
using GalbeLia.Controls.Settings;
using GalbeLia.Helper;
using GalbeLia.Infrastructure;
using BrisaNia_Infrastructure;
using BrisaNia_Infrastructure.Serialization;
using BrisaNia_InfrastructureWPF.Windows;
using IWshRuntimeLibrary;
using Microsoft.Web.Administration;
using File = System.IO.File;
using Brisania.Licensing.LicenseServerClient;
using Brisania.Licensing.LicenseServerClient.LicenseServer;
using MessageBox = System.Windows.MessageBox;
using GalbeLia.Constants;
using System.Windows;
using Directory = System.IO.Directory;
using Brisania.Licensing.Common.Utils.Exceptions;
using GalbeLia.Controls.InstallSoftware;

namespace GalbeLia
{
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// Runs action with a logger named after this type plus name and logs how long it took. If
        /// action throws, the completion line is not written and the exception reaches the caller.
        /// </summary>
        private void LogMethod(string name, Action<ILog> action)
        {
            var logger = LogManager.GetLogger(GetType().Name + "." + name);
            var sw = Stopwatch.StartNew();
            logger.Debug("Start");
            action(logger);
            logger.Debug("Completed with duration {0}", sw.Elapsed);
        }

        /// <summary>
        /// Only machine and license loading and the first installation refresh are guarded. A
        /// failure there is logged as fatal, shown, and closes the window before any server
        /// contact.
        /// </summary>
        public void Initialize()
        {
            try
            {
                this.MachineSerial = MachineKey.GetClientSerial().MachineSerial;
                this.RootDirectory = Licensing.GetRootDirectory();
                this.MachineName = Environment.MachineName;
                this.Username = Brisania.Licensing.Common.Utils.Environment2.FullUsername;
                this.Beta = LicenseSetting.GetBetaOnStartup();
                this.Master = LicenseSetting.GetMasterOnStartup();

                RefreshInstallations();
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.ToString());

                // ShowMessage takes the collection by ref, so the property is first copied into a
                // local.
                var Errors = this.Errors;
                MessageHelper.ShowMessage(ex.Skip<TypeInitializationException>().Summary(), ref Errors);
                this.Close();
                return;
            }

            var noWindow = MainArgs.HasKey(MainArgKey.NoWindow);

            // Shortcuts and the license flag are set from local data before the server is
            // contacted.
            CreateShortcuts();
            RefreshHasActiveLicense();
            LoadAsync(() =>
                {
                    if (ServerAvailable)
                    {
                        LogMethod("UpdateLicense", logger => Licensing.UpdateLicenseAsync().GetAwaiter().GetResult());
                        LogMethod(nameof(Licensing.UpdateInstallations), logger => Licensing.UpdateInstallations());
                    }
                },
                () =>
                {
                    // If the server is unavailable when the follow-up runs, startup stops here.
                    // There is no license prompt, no migration and no command-line action, and
                    // StartupCompleted is not raised.
                    if (!ServerAvailable)
                    {
                        return;
                    }

                    RefreshHasActiveLicense();


                    var activationCode = MainArgs.GetValue<string>(MainArgKey.ActivationCode);

                    // Handles having neither an active license nor an activation code on the
                    // command line. In console mode (NoWindow) the error is written and the window
                    // closes. Otherwise the settings screen opens with its activation-code field
                    // shown. A code saved there is captured into the local activationCode, and
                    // closing the screen continues with InitializeLicense whether or not a code
                    // was entered.
                    if (!HasActiveLicense && activationCode == null)
                    {
                        if (noWindow)
                        {
                            Console.Error.WriteLine("No license found");
                            Close();
                        }
                        else
                        {
                            var vm = new SettingsViewModel(this)
                            {
                                ShowActivationCode = true,
                            };
                            vm.Saved += SettingsViewModel_Saved;
                            vm.Saved += (s, e) => { activationCode = vm.ActivationCode; };
                            vm.Closed += (s, e) =>
                            {
                                InitializeLicense(activationCode);
                            };
                            this.ControlViewModel = vm;
                        }
                        return;
                    }

                    InitializeLicense(activationCode);
                });

            // Second startup stage: applies an activation code when one exists. Unless the
            // UpdateLicense key asks to exit right after, it then re-reads the license flag, runs
            // the migration and handles command-line actions. StartupCompleted is raised directly
            // or through UpdateProducts on every path but two: the UpdateLicense exit and the
            // early return when the product to install already exists.
            void InitializeLicense(string activationCode)
            {
                LoadAsync(() =>
                {
                    if (activationCode != null)
                    {
                        LogMethod("UpdateLicense", logger => Licensing.UpdateLicenseAsync(activationCode).GetAwaiter().GetResult());
                    }
                },
                () =>
                {
                    if (MainArgs.HasKey(MainArgKey.UpdateLicense))
                    {
                        Close();
                        return;
                    }

                    RefreshHasActiveLicense();

                    try
                    {
                        // Migration errors are logged and shown but do not stop startup; a fresh
                        // local collection is passed here rather than this.Errors.
                        LogMethod(nameof(MigrateOldToNew), logger => MigrateOldToNew());
                    }
                    catch (Exception ex)
                    {
                        var Errors = new System.Collections.ObjectModel.ObservableCollection<string>();

                        Logger.Error(ex);

                        MessageHelper.ShowMessage(
                        $"Migration failed: {ex.Summary()}",
                        ref Errors);
                    }

                    // In these batch modes the window closes when StartupCompleted is raised.
                    // Subscribing before the update calls below ensures the event is not missed.
                    if (MainArgs.HasKey(MainArgKey.ExitOnStartup) || MainArgs.HasKey(MainArgKey.UpdateAll) || MainArgs.HasKey(MainArgKey.Update) || MainArgs.HasKey(MainArgKey.UpdateByDescription))
                    {
                        this.StartupCompleted += (s, e) => this.Close();
                    }

                    // The value has the form productCode:methodName. For example, ProdA:Installed
                    // finds the first installation with code ProdA, gets its product installer,
                    // and calls the public method Installed through reflection with the stored
                    // Installation as its only argument. A value without exactly one colon, an
                    // unknown product, a missing installer or a missing method is silently
                    // ignored.
                    var tempInstaller = MainArgs.GetValue<string>(MainArgKey.Installer);
                    if (tempInstaller != null && HasActiveLicense)
                    {
                        var arr = tempInstaller.Split(':');
                        if (arr.Length == 2)
                        {
                            var productCode = arr[0];
                            var instMethod = arr[1];

                            var product = Installations.FirstOrDefault(x => x.ProductCode == productCode);
                            if (product != null)
                            {
                                var installer = ProductInstallerHelper.GetProductInstaller(product.ProductCode, product.ParentProductCode);
                                if (installer != null)
                                {
                                    try
                                    {
                                        var mi = installer.GetType().GetMethod(instMethod);
                                        if (mi != null)
                                        {
                                            var inst = LicenseSetting.GetInstallation(product.InstallationId);

                                            mi.Invoke(installer, new object[] { inst });
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // MethodInfo.Invoke wraps the called method's exception in
                                        // a TargetInvocationException, so the inner exception is
                                        // reported when there is one.
                                        HandleException(e.InnerException ?? e);
                                    }
                                }
                            }
                        }
                    }

                    // Install names a product code. If an installation with that code already
                    // exists (case-insensitive), this returns from the whole follow-up, so no
                    // update handling or StartupCompleted follows. Otherwise a new Installation
                    // named after the product is stored and added at the latest version with
                    // closeAfterInstall, so the window closes once it is updated.
                    var installerArgs = MainArgs.GetValue<string>(MainArgKey.Install);
                    if (installerArgs != null && HasActiveLicense)
                    {
                        if (Installations.FirstOrDefault(x => x.ProductCode.ToLower() == installerArgs.ToLower()) != null)
                        {
                            return;
                        }

                        var productInfo = Licensing.GetProduct(installerArgs).Product;

                        var productName = productInfo.Product;

                        var inst = new Installation();
                        inst.ProductCode = productInfo.Code;
                        inst.ProductDescription = productInfo.Product;
                        inst.Description = productName;
                        // Strips surrounding whitespace, then backslashes at either end; for
                        // example " Foo\ " becomes "Foo\" and then "Foo".
                        inst.Directory = productName.Trim().Trim(new[] { '\\' });
                        LicenseSetting.AddInstallation(inst);

                        AddInstallation(inst.Id, null, false, UpdateVersionType.Latest, closeAfterInstall: true);
                    }

                    var hasActiveLicense = this.HasActiveLicense;

                    if (hasActiveLicense)
                    {
                        var forceUpdate = MainArgs.HasKey(MainArgKey.ForceUpdate);

                        // Parses the Type key case-insensitively, so "beta" gives UpdateType.Beta.
                        // A missing key gives null, and an unknown name makes Enum.Parse throw.
                        UpdateType? GetUpdateType()
                        {
                            var value = MainArgs.GetValue<string>(MainArgKey.Type);
                            return value == null ? null as UpdateType? : (UpdateType)Enum.Parse(typeof(UpdateType), value, true);
                        }

                        // Only the first matching key applies, in this order: UpdateAll, Update,
                        // UpdateByDescription, then the stored update-all-on-startup setting. With
                        // none of them, startup completes without updating.
                        if (MainArgs.HasKey(MainArgKey.UpdateAll))
                        {
                            var updateType = GetUpdateType();

                            UpdateProducts(null, updateType: updateType, forceUpdate: forceUpdate);
                        }
                        else if (MainArgs.GetValue<string>(MainArgKey.Update) != null)
                        {
                            var productCode = MainArgs.GetValue<string>(MainArgKey.Update);
                            var updateType = GetUpdateType();

                            UpdateProducts(productCode, updateType: updateType, forceUpdate: forceUpdate);
                        }
                        else if (MainArgs.GetValue<string>(MainArgKey.UpdateByDescription) != null)
                        {
                            var productDescription = MainArgs.GetValue<string>(MainArgKey.UpdateByDescription);
                            var updateType = GetUpdateType();

                            UpdateProducts(productDescription, isDescription: true, updateType: updateType, forceUpdate: forceUpdate);
                        }
                        else if (LicenseSetting.GetUpdateAllOnStartup())
                        {
                            UpdateProducts(null, forceUpdate: forceUpdate);
                        }
                        else
                        {
                            StartupCompleted?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        StartupCompleted?.Invoke(this, EventArgs.Empty);
                    }
                },
                "Updating license...");
            }
        }

        /// <summary>
        /// Places a shortcut to the entry executable in the root directory and in the current
        /// user's Start Menu programs folder, skipping any that already exist. A failure in one
        /// folder is swallowed, so the other folder is still tried and startup goes on.
        /// </summary>
        private void CreateShortcuts()
        {
            var folders = new[] {
                RootDirectory,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft\\Windows\\Start Menu\\Programs"),
            };
            var fileName = "BrisaNia Updater.lnk";

            foreach (var dir in folders)
            {
                // Shortcut exists already, do nothing
                var shortcutPath = Path.Combine(dir, fileName);
                if (File.Exists(shortcutPath))
                {
                    continue;
                }

                try
                {
                    var shell = new WshShell();
                    var shortCut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);

                    shortCut.TargetPath = Assembly.GetEntryAssembly().Location;
                    shortCut.Description = ProductName;
                    shortCut.WorkingDirectory = System.IO.Path.GetDirectoryName(shortCut.TargetPath);
                    shortCut.Save();
                }
                catch { }
            }
        }


        /// <summary>
        /// Splits a single RevitModules installation into one installation per listed version. Each
        /// version gets a subfolder of the old root, which receives the shared and version-specific
        /// addins, the config folder, every other top-level folder except bin, addins, config and
        /// the version folders, and every top-level file. The old top-level content is then
        /// deleted, the new installations are stored and shown, and the old one is removed. Finally
        /// the installer is told about each new installation. SingleOrDefault throws if two such
        /// installations exist.
        /// </summary>
        private void MigrateOldToNew()
        {
            var oldRevitRibbonInstallation = Installations.SingleOrDefault(x => x.ProductCode == "RevitModules");

            if (oldRevitRibbonInstallation != null)
            {
                var inst = LicenseSetting.GetInstallation(oldRevitRibbonInstallation.InstallationId);

                var newInstallations = new List<Installation>();

                var root = Path.Combine(RootDirectory, inst.Directory);
                if (Directory.Exists(root))
                {
                    string[] revitVersions = new[] { "2015", "2016", "2017", "2018" };

                    // The listings are taken before the version folders are created. Version
                    // folders that already existed are excluded by name in the copy and delete
                    // loops below.
                    var dirs = Directory.GetDirectories(root, "*", SearchOption.TopDirectoryOnly);
                    var files = Directory.GetFiles(root, "*", SearchOption.TopDirectoryOnly);

                    foreach (var revitVersion in revitVersions)
                    {
                        var newRoot = Path.Combine(root, revitVersion);
                        Directory.CreateDirectory(newRoot);

                        var addinsRoot = Path.Combine(root, "addins");
                        if (Directory.Exists(addinsRoot))
                        {
                            var addInFiles = Directory.GetFiles(addinsRoot, "*", SearchOption.TopDirectoryOnly);

                            var newAddinsRoot = Path.Combine(newRoot, "addins");

                            Directory.CreateDirectory(newAddinsRoot);

                            //copy general files
                            foreach (var file in addInFiles)
                            {
                                // Takes the text after the last backslash as the file name.
                                var fileName = file.Split('\\').Last();

                                System.IO.File.Copy(file, Path.Combine(newAddinsRoot, fileName), true);
                            }

                            //copy versioned files
                            var newAddinsVersionRoot = Path.Combine(addinsRoot, revitVersion);
                            if (Directory.Exists(newAddinsVersionRoot))
                            {
                                // Version-specific addins, for example addins\2016 for 2016, are
                                // copied after the shared addins into the same target folder.
                                Directory2.CopyDirectory(newAddinsVersionRoot, newAddinsRoot, true);
                            }
                        }

                        var configDir = Path.Combine(root, "config");
                        if (Directory.Exists(configDir))
                        {
                            Directory2.CopyDirectory(configDir, Path.Combine(newRoot, "config"), true);
                        }

                        foreach (var dir in dirs)
                        {
                            var name = dir.Split('\\').Last();
                            if (!revitVersions.Contains(name) && name != "bin" && name != "addins" && name != "config")
                            {
                                Directory2.CopyDirectory(dir, Path.Combine(newRoot, name), true);
                            }
                        }

                        foreach (var file in files)
                        {
                            var fileName = file.Split('\\').Last();

                            System.IO.File.Copy(file, Path.Combine(newRoot, fileName), true);
                        }

                        // Each new installation is a child of RevitModules with a version suffix;
                        // for 2017 its code is RevitModules2017 and its directory
                        // RevitModules\2017.
                        newInstallations.Add(new Installation()
                        {
                            ParentProductCode = "RevitModules",
                            Directory = "RevitModules\\" + revitVersion,
                            ProductCode = "RevitModules" + revitVersion,
                            ProductDescription = "Revit addons " + revitVersion,
                            UpdatedAt = DateTime.Now,
                            Version = "1.0.0.0",
                        });
                    }

                    //delete all non new directories
                    foreach (var dir in dirs)
                    {
                        var name = dir.Split('\\').Last();
                        if (!revitVersions.Contains(name))
                        {
                            // Retries each deletion up to 10 times with 100 ms pauses, about one
                            // second in all. A folder that still fails is left in place and
                            // migration continues without an error.
                            int i = 0;
                            while (i < 10)
                            {
                                try
                                {
                                    Directory2.DeleteDirectory(dir);
                                }
                                catch
                                {
                                    i++;
                                    Thread.Sleep(100);
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                    //delete all non new files in root
                    foreach (var file in files)
                    {
                        // Same bounded retry as for folders; a file that still cannot be deleted
                        // is left behind silently.
                        int i = 0;
                        while (i < 10)
                        {
                            try
                            {
                                System.IO.File.Delete(file);
                            }
                            catch
                            {
                                i++;
                                Thread.Sleep(100);
                                continue;
                            }
                            break;
                        }
                    }

                    //delete the old directory & add the new installations
                    LicenseSetting.AddInstallations(newInstallations);
                    LicenseSetting.RemoveInstallation(inst.Id);

                    foreach (var newInst in newInstallations)
                    {
                        // The fifth argument is forceUpdate, so each new installation is updated
                        // at the latest version even if it looks current.
                        AddInstallation(newInst.Id, null, false, UpdateVersionType.Latest, true);
                    }

                    Installations.Remove(oldRevitRibbonInstallation);
                    var installer = ProductInstallerHelper.GetProductInstaller(inst.ProductCode, inst.ParentProductCode);
                    if (installer != null)
                    {
                        foreach (var newInst in newInstallations)
                        {
                            try
                            {
                                installer.Installed(newInst);
                            }
                            catch (Exception e)
                            {
                                HandleException(e);
                            }
                        }
                    }

                    Licensing.UpdateInstallations();
                }
            }
        }

        /// <summary>
        /// productCode filters installations by product code, or by description when isDescription
        /// is set; null or empty selects all. updatingCount counts started updates under
        /// lockObject. end clears IsUpdatingAll, writes the collected results, may start a process,
        /// and raises StartupCompleted.
        /// </summary>
        private void UpdateProducts(string productCode, bool isDescription = false, UpdateType? updateType = null, bool forceUpdate = false)
        {

            IsUpdatingAll = true;
            var lockObject = new Object();
            var updatingCount = 0;
            var output = new ClientUpdaterOutput();

            var noParallel = MainArgs.HasKey(MainArgKey.NoParallel);

            if (MainArgs.HasKey(MainArgKey.NoWindow))
            {
                Console.Out.WriteLine("Updating products...");
            }

            // With no installations, end runs at once, so StartupCompleted is still raised.
            if (!Installations.Any())
            {
                if (MainArgs.HasKey(MainArgKey.NoWindow))
                {
                    Console.Out.WriteLine("No installed products found");
                }

                end();
                return;
            }

            // Completion callback for parallel mode: it decrements the counter under the lock and
            // ends when the counter reaches zero. For example, three matching installations raise
            // the count to 3, and the third Updated or UpdateError triggers end.
            Action installationUpdateCompleted = () =>
            {
                lock (lockObject)
                {
                    updatingCount--;

                    if (updatingCount <= 0)
                    {
                        end();
                    }
                }
            };

            // Returns false without touching an installation that fails the filter. For a match,
            // it hooks Updated and UpdateError, each of which records a result in output and calls
            // updateCompleted, then starts the update. Description matching uses the installation
            // description and falls back to the product description.
            Func<ProductViewModel, Action, bool> update = (installation, updateCompleted) =>
            {
                if (!string.IsNullOrEmpty(productCode))
                {
                    if (isDescription && ((installation.InstallationDescription ?? installation.ProductDescription) != productCode))
                        return false;
                    else if (!isDescription && installation.ProductCode != productCode)
                        return false;
                }

                if (MainArgs.HasKey(MainArgKey.NoWindow))
                {
                    Console.Out.WriteLine("[{0}] Current version {1}", installation.InstallationDescription ?? installation.ProductDescription, installation.Version);
                }

                lock (lockObject)
                {
                    updatingCount++;
                }

                EventHandler<ProductViewModel.UpdatedEventArgs> onUpdated = (s, e) =>
                {
                    var result = e.Result;

                    if (result != null)
                    {
                        output.Products.Add(new ClientUpdaterOutput.ProductUpdateResult()
                        {
                            ProductCode = result.ProductCode,
                            DownloadStatus = result.DownloadStatus,
                            Version = result.Version,
                            Beta = result.Beta,
                            ErrorMessage = result.ErrorMessage
                        });
                    }

                    updateCompleted();
                };
                installation.Updated += onUpdated;

                EventHandler<ProductViewModel.UpdateErrorEventArgs> onError = (s, e) =>
                {
                    var prod = (ProductViewModel)s;

                    var exception = e.Exception;

                    Console.Error.WriteLine($"Error while updating {prod.InstallationDescription}: {exception.Summary()}");

                    HandleException(exception);

                    output.Products.Add(new ClientUpdaterOutput.ProductUpdateResult()
                    {
                        ProductCode = prod.ProductCode,
                        ErrorMessage = exception.Message
                    });

                    updateCompleted();
                };
                installation.UpdateError += onError;

                // Defaults come from the stored Master and Beta startup settings, not from the
                // window toggles. A Type key overrides both: Master sets master only, Beta sets
                // beta only, and Production clears both.
                var parameters = new ProductViewModel.UpdateProductParameters()
                {
                    UpdateVersionType = UpdateVersionType.Latest,
                    Master = LicenseSetting.GetMasterOnStartup(),
                    Beta = LicenseSetting.GetBetaOnStartup(),
                    ForceUpdate = forceUpdate,
                };

                if (updateType != null)
                {
                    switch (updateType)
                    {
                        case UpdateType.Master:
                            parameters.Beta = false;
                            parameters.Master = true;
                            break;
                        case UpdateType.Beta:
                            parameters.Beta = true;
                            parameters.Master = false;
                            break;
                        case UpdateType.Production:
                            parameters.Beta = false;
                            parameters.Master = false;
                            break;
                    }
                }

                installation.Update(parameters);

                return true;
            };

            // Sequential mode dequeues one installation at a time. The next one starts only from
            // the previous one's completion callback, or at once when the previous one was
            // filtered out. An empty queue resets the counter and runs end.
            if (noParallel)
            {
                var queue = Installations.ToQueue();
                // Declared before it is assigned, so updateNext and updateQueue can call each
                // other.
                Action updateQueue = null;
                Action updateNext = () =>
                {
                    if (queue.Any())
                    {
                        updateQueue();
                    }
                    else
                    {
                        lock (lockObject)
                        {
                            updatingCount = 0;
                        }

                        end();
                    }
                };
                updateQueue = () =>
                {
                    var installation = queue.Dequeue();
                    var result = update(installation, updateNext);
                    if (!result)
                    {
                        updateNext();
                    }
                };

                updateQueue();
            }
            else
            {
                // Parallel mode starts all matching updates at once. If none matched, nothing will
                // call the completion callback, so end runs here.
                var started = false;
                foreach (var installation in Installations)
                {
                    started |= update(installation, installationUpdateCompleted);
                }
                if (!started)
                {
                    end();
                }
            }

            // The XML result goes to standard output only when NoWindow is absent.
            // ExecuteAfterUpdate, when given, is passed to Process.Start before StartupCompleted
            // is raised.
            void end()
            {
                IsUpdatingAll = false;

                if (!MainArgs.HasKey(MainArgKey.NoWindow))
                {
                    Console.Out.Write(XmlSerialization.SerializeToString(output));
                }

                var executeAfterUpdate = MainArgs.GetValue<string>(MainArgKey.ExecuteAfterUpdate);
                if (executeAfterUpdate != null)
                {
                    Process.Start(executeAfterUpdate);
                }

                StartupCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the IIS view only for a server installation whose licensed products include one
        /// with an IIS default application path. In every other case, including any failure while
        /// checking, _iis becomes null and installations are shown without IIS applications.
        /// </summary>
        private void RefreshIis()
        {
            if (LicenseSetting.GetIsServerInstallation() == true)
            {
                try
                {
                    var licenseProducts = LicenseSetting.GetLicenseProducts();

                    // Any stops at the first product that has an IIS path, so GetProduct is not
                    // called for the remaining products.
                    var hasIisProduct = licenseProducts.Any(x => !string.IsNullOrEmpty(Licensing.GetProduct(x.ProductCode).Product.IisDefaultApplicationPath));
                    if (hasIisProduct)
                    {
                        this._iis = new IisViewModel(this, ServerManagerHelper.GetServerManager);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    this.Log.Error(ex, "Unable to load IIS sites and applications");
                }
            }

            this._iis = null;
        }

        /// <summary>
        /// Product views are built here so that removal and pending-step changes always feed back
        /// to this view model.
        /// </summary>
        private ProductViewModel NewProductViewModel(string installationId, IisApplicationViewModel iisApplication, bool isNewInstallation = false)
        {
            var installation = new ProductViewModel(this, installationId, _iis, iisApplication, isNewInstallation);
            installation.Removed += Installation_RemoveInstallation;
            installation.InstallationsSteps.PropertyChanged += InstallationsSteps_PropertyChanged;

            return installation;
        }

        /// <summary>
        /// Only HasPendingSteps matters here; its change refreshes the computed pending-steps
        /// count.
        /// </summary>
        private void InstallationsSteps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasPendingSteps")
            {
                OnPropertyChanged(nameof(InstallationsWithPendingInstallationStepsCount));
            }
        }

        /// <summary>
        /// In async mode, IIS and installation data are built in the LoadAsync work delegate and
        /// returned as an anonymous object, and the follow-up assigns both collections from it. The
        /// synchronous path rebuilds SiteInstallations from the newly assigned Installations.
        /// </summary>
        private void RefreshInstallations(bool async = false)
        {
            if (async)
            {
                LoadAsync(() =>
                {
                    RefreshIis();
                    var installations = GetInstallations();
                    var siteInstallations = GetSiteInstallations(installations);

                    return new { installations, siteInstallatons = siteInstallations };
                },
                res =>
                {
                    Installations = res.installations.ToObservableCollection();
                    SiteInstallations = res.siteInstallatons.ToObservableCollection();
                },
                "Refreshing...");
            }
            else
            {
                RefreshIis();

                Installations = GetInstallations().ToObservableCollection();
                RefreshSiteInstallations();
            }
        }
        /// <summary>
        /// Maps each stored installation to product views. When IIS data exists, there is one view
        /// per IIS application whose physical path equals the installation directory
        /// (case-insensitive), so an installation served by two applications appears twice. With no
        /// IIS data or no match there is a single view without an application. Results are sorted
        /// by installation description, falling back to product description.
        /// </summary>
        private List<ProductViewModel> GetInstallations()
        {
            return LicenseSetting
                .GetInstallations()
                .SelectMany(installation =>
                {
                    if (_iis != null)
                    {
                        var iisApplications = _iis.Sites
                            .SelectMany(x => x.Applications)
                            .Where(x => string.Equals(x.PhysicalPath, installation.DirectoryFullPath, StringComparison.InvariantCultureIgnoreCase))
                            .ToList();

                        if (iisApplications?.Count > 0)
                        {
                            return iisApplications.Select(iisApp => NewProductViewModel(installation.Id, iisApp));
                        }
                    }

                    return new[] { NewProductViewModel(installation.Id, null) };
                })
                .OrderBy(x => x.InstallationDescription ?? x.ProductDescription)
                .ToList();
        }
        /// <summary>
        /// Groups product views into one manager per IIS site, sorted by site name. A final group
        /// for views without an IIS application is added only when it has members.
        /// </summary>
        private List<IisSiteManagerViewModel> GetSiteInstallations(IList<ProductViewModel> installations)
        {
            var orphandedApplications = new IisSiteManagerViewModel(this, null, parent =>
            {
                return installations
                    .Where(x => x.IisApplication == null);
            });

            var list = _iis?.Sites
                .Select(site => new IisSiteManagerViewModel(this, site, parent =>
                {
                    return installations.Where(x => x.IisApplication?.Site == site);
                }))
                .OrderBy(x => x.Site.Name)
                .ToList();
            // Without IIS data _iis is null, so the list starts empty and can hold only the group
            // without a site.
            if (list == null)
            {
                list = new List<IisSiteManagerViewModel>();
            }

            if (orphandedApplications.Applications.Any())
            {
                list.Add(orphandedApplications);
            }

            return list;
        }
        private void RefreshSiteInstallations(IList<ProductViewModel> installations = null)
        {
            SiteInstallations = GetSiteInstallations(installations ?? Installations).ToObservableCollection();
        }

        /// <summary>
        /// Removes the view from the flat list and from every site group, keeping both collections
        /// in step without a rebuild.
        /// </summary>
        private void Installation_RemoveInstallation(object sender, EventArgs e)
        {
            var installation = (ProductViewModel)sender;
            this.Installations.Remove(installation);

            foreach (var siteInstallation in SiteInstallations)
            {
                siteInstallation.Applications.Remove(installation);
            }
        }
    }
}
