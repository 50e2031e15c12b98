/*
 * Wraps one installation step of a product. It resolves the step's file under the product
 * directory, mirrors the step's data for binding, and owns an InstallationNoteContentViewModel
 * that previews the file. Steps with an .exe, .ps1, .bat or .cmd extension can be run as a
 * process. A successful run, like the manual mark and unmark commands, goes through
 * MarkAsExecuted, which updates the step, refreshes the dependent properties and raises Executed
 * with the new flag. A failed run throws ValidationException from the load delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;

namespace GalbeLia.Controls.Product
{
    public class InstallationNoteViewModel : ControlViewModelBase
    {
        #region Fields (2)

        private readonly ProductViewModel _product;
        private readonly string[] _executableExtensions = new string[] { ".exe", ".ps1", ".bat", ".cmd" };

        #endregion Fields

        #region Constructors (1)

        public InstallationNoteViewModel(ViewModelBase parent, ProductViewModel product, ProductInstallationStepsViewModel.InstallationStep step) : base(parent)
        {
            _product = product;
            Step = step;
            FullPath = System.IO.Path.Combine(product.DirectoryFullPath, step.RelativePath);
            // Must come after FullPath is assigned, because the content view model reads FullPath
            // in its constructor.
            Content = new InstallationNoteContentViewModel(this);
        }

        #endregion Constructors

        #region Properties (12)

        /// <summary>
        /// Gets or sets FullPath.
        /// </summary>
        public string FullPath { get; }

        /// <summary>
        /// Checked against the disk on every read; nothing is cached.
        /// </summary>
        public bool Exists => System.IO.File.Exists(FullPath);



        public ProductInstallationStepsViewModel.InstallationStep Step { get; }
        public DateTime? ExecutedAt => Step.ExecutedAt;
        public string RelativePath => Step.RelativePath;
        public DateTime? Date => Step.Date;
        public string Name => Step.Name;
        public InstallationNoteCondition Condition => Step.Condition;
        public string Extension => Step.Extension;
        /// <summary>
        /// True only for a runnable extension whose step has no ExecutedAt yet; extensions are
        /// matched case-sensitively.
        /// </summary>
        public bool CanExecute => _executableExtensions.Contains(Extension) ? !ExecutedAt.HasValue : false;
        public InstallationNoteContentViewModel Content { get; }

        public bool IsExecuted
        {
            get => ExecutedAt.HasValue;
            set
            {
                // Returns early when the state is already the requested one, so no duplicate
                // Executed event is raised.
                if (this.IsExecuted == value)
                    return;

                // MarkAsExecuted already raises ExecutedAtDescription and CanExecute, so only
                // IsExecuted is raised here.
                MarkAsExecuted(value);
                OnPropertyChanged(nameof(IsExecuted));
            }
        }
        public string? ExecutedAtDescription
        {
            get
            {
                if (!Step.ExecutedAt.HasValue)
                    return null;

                // In a custom date format, '/' is the culture's date separator, so the separator
                // shown follows the current culture.
                return $"{ Step.ExecutedAt:dd/MM/yyyy} by {Step.ExecutedBy}";
            }
        }
        public event EventHandler<ExecutedEventArgs>? Executed;

        #endregion Properties

        #region Methods (6)

        // Public Methods (2) 

        public void FillInExecutedByAndAt(bool executed)
        {
            // Unlike MarkAsExecuted, this only updates the step and the bindings and raises no
            // Executed event.
            Step.MarkAsExecuted(executed);
            OnPropertyChanged(nameof(ExecutedAtDescription));
            OnPropertyChanged(nameof(CanExecute));
        }

        public void MarkAsExecuted(bool executed = true)
        {
            FillInExecutedByAndAt(executed);
            // Listeners receive the flag that was passed in, so unmarking raises Executed with
            // false.
            Executed?.Invoke(this, new ExecutedEventArgs(executed));
        }

        // Private Methods (3) 

        private void Execute()
        {
            LoadAsync(
                load: () =>
                {
                    using var process = StartNewProcess();
                    // Stderr is read to the end before waiting, so a child that fills the pipe
                    // can't block while this method waits on it; .exe steps don't redirect stderr,
                    // so for them only the exit code counts.
                    var output = process.StartInfo.RedirectStandardError ? process.StandardError.ReadToEnd() : null;
                    process.WaitForExit();
                    // Any stderr text counts as a failure even with exit code 0; that text becomes
                    // the exception message, and otherwise a generic message is used.
                    if (process.ExitCode != 0 || !string.IsNullOrEmpty(output))
                    {
                        if (!string.IsNullOrEmpty(output))
                            throw new ValidationException(output);

                        throw new ValidationException("An error occurred during execution");
                    }
                }, 
                action: () =>
                {
                    MarkAsExecuted(true);
                });
        }

        private Process StartNewProcess()
        {
            switch (Extension)
            {
                case ".exe":
                    // Started with the default start settings and no stream redirection.
                    return Process.Start(FullPath);
                case ".ps1":
                    // Named parameters passed to the script; the IIS entries are added only when
                    // the product has an IIS application.
                    var dic = new Dictionary<string, string>();
                    dic.Add("ApplicationFullPath", _product.DirectoryFullPath);
                    if (_product.IisApplication != null)
                    {
                        dic.Add("IisSiteName", _product.IisApplication.Site.Name);
                        dic.Add("IisApplicationPath", _product.IisApplication.Path);
                        dic.Add("IisApplicationPoolName", _product.IisApplication.ApplicationPoolName);
                    }
                    var arguments = new StringBuilder();
                    // Single quotes are doubled to escape them inside PowerShell single-quoted
                    // strings, so C:\a'b.ps1 becomes & 'C:\a''b.ps1', run with the call operator.
                    arguments.Append("& '" + FullPath.Replace("'", "''") + "'");
                    foreach (var item in dic)
                    {
                        // A null value becomes an empty string, so each parameter is always
                        // passed, for example -ApplicationFullPath 'C:\App'.
                        arguments.Append(" -" + item.Key + " '" + (item.Value ?? string.Empty).Replace("'", "''") + "'");
                    }

                    Process process = new Process();
                    process.StartInfo.FileName = "powershell.exe";
                    process.StartInfo.Arguments = arguments.ToString();
                    // UseShellExecute must be false for RedirectStandardError to be allowed.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();
                    return process;
                case ".bat":
                case ".cmd":
                    process = new Process();
                    process.StartInfo.FileName = "cmd.exe";
                    // cmd /c strips the first and last quote from the command line, so the doubled
                    // quotes leave the path itself quoted and paths with spaces stay intact.
                    process.StartInfo.Arguments = "/c \"\"" + FullPath + "\"\"";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();
                    return process;
                default:
                    // Reached for any extension outside the four runnable ones; Execute itself
                    // does not check CanExecute.
                    throw new NotSupportedException();
            }
        }

        #endregion Methods

        #region Commands

        public ICommand OpenExplorerCommand { get { return NewCommand(OpenExplorerCommand_Execute, nameof(OpenExplorerCommand)); } }

        private void OpenExplorerCommand_Execute(object obj)
        {
            // The /select switch opens Explorer on the note's folder with the file highlighted.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer",
                Arguments = $"/e, /select, \"{FullPath}\""
            });
        }

        public ICommand ExecuteCommand { get { return NewCommand(ExecuteCommand_Execute, nameof(ExecuteCommand)); } }

        private void ExecuteCommand_Execute(object obj)
        {
            Execute();
        }

        public ICommand MarkAsExecutedCommand { get { return NewCommand(MarkAsExecutedCommand_Execute, nameof(MarkAsExecutedCommand)); } }

        private void MarkAsExecutedCommand_Execute(object obj)
        {
            MarkAsExecuted(true);
        }

        public ICommand RemoveMarkAsExecutedCommand { get { return NewCommand(RemoveMarkAsExecutedCommand_Execute, nameof(RemoveMarkAsExecutedCommand)); } }

        private void RemoveMarkAsExecutedCommand_Execute(object obj)
        {
            MarkAsExecuted(false);
        }

        #endregion
        
        /// <summary>
        /// Carries the flag passed to MarkAsExecuted: true when a step is marked, false when the
        /// mark is removed.
        /// </summary>
        public class ExecutedEventArgs : EventArgs
        {
            public ExecutedEventArgs(bool executed)
            {
                Executed = executed;
            }

            public bool Executed { get; }
        }
    }
}
