/*
 * Shows an installation note in the view and keeps markdown notes live. Whenever the DataContext
 * changes or the control loads, the view model is reinitialized, a markdown file is read straight
 * into MarkdownViewer, and a watcher is started on the note's file so that edits run the same path
 * again. The watcher is the only state kept between calls: each new one replaces and stops the
 * previous one, and unloading stops it and drops it.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;


namespace GalbeLia.Controls.Product
{
    /// <summary>
    /// Interaction logic for InstallationNoteContentView.xaml
    /// </summary>
    public partial class InstallationNoteContentView
    {
        #region Fields (1)

        private FileSystemWatcher? _contentWatcher;

        #endregion Fields

        #region Constructors (1)

        public InstallationNoteContentView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(InstallationNoteContentView_DataContextChanged);
        }

        #endregion Constructors

        #region Methods (5)

        // Private Methods (5) 

        private void Initialize()
        {
            // A DataContext of any other type throws here; null is allowed and skips all of the
            // work below.
            var vm = (InstallationNoteContentViewModel)DataContext;
            vm?.Initialize();
            if (vm != null)
            {
                ShowMarkdown(vm);
                // Initialize runs on both DataContextChanged and Loaded, so a watcher may already
                // exist; stopping it first keeps the old file from still pushing updates.
                if (_contentWatcher != null)
                {
                    _contentWatcher.EnableRaisingEvents = false;
                    _contentWatcher.Stop();
                }
                _contentWatcher = FileSystemWatcher2.Watch(vm.FullPath, (e, a) =>
                {
                    vm.Initialize();
                    // The watcher callback may run off the UI thread, so the viewer is updated
                    // through the Dispatcher rather than directly.
                    Dispatcher.BeginInvoke(new Action(() => ShowMarkdown(vm)));
                }, 500);
                _contentWatcher.EnableRaisingEvents = true;
            }
        }

        private void ShowMarkdown(InstallationNoteContentViewModel vm)
        {
            if (vm.IsMarkdown)
            {
                // Non-markdown notes are left to the view model's Content; here the whole file is
                // read synchronously on the calling thread.
                MarkdownViewer.Markdown = File.ReadAllText(vm.FullPathUri.LocalPath);
            }
        }

        private void InstallationNoteContentView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Initialize();
        }

        private void InstallationNoteContentView_OnLoaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void InstallationNoteContentView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _contentWatcher?.Stop();
            _contentWatcher = null;
        }

        #endregion Methods
    }
}
