/*
 * Supplies the preview text of one installation note. Initialize decides by extension: markdown
 * files and files that can't be previewed get a null Content, while text-like files are read and,
 * for XML and JSON, pretty-printed before Content is set and bound views are notified. Path data
 * comes from the owning InstallationNoteViewModel, which must already have its FullPath set when
 * this object is constructed.
 */
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;


namespace GalbeLia.Controls.Product
{
    public class InstallationNoteContentViewModel : ControlViewModelBase
    {
        #region Fields (3)

        private string? _content;

        private readonly InstallationNoteViewModel _installationNoteViewModel;
        /// <summary>
        /// Matched case-sensitively against the step's extension, so ".MD" or ".Xml" would not
        /// count as previewable.
        /// </summary>
        private readonly string[] _previewableExtensions = new string[] { ".txt", ".md", ".ps1", ".bat", ".cmd", ".sql", ".xml", ".json" };

        #endregion Fields

        #region Constructors (1)

        public InstallationNoteContentViewModel(InstallationNoteViewModel installationNoteViewModel) : base(installationNoteViewModel)
        {
            _installationNoteViewModel = installationNoteViewModel;
            // Throws if FullPath is not an absolute path; the view reads markdown through this
            // Uri's LocalPath.
            FullPathUri = new Uri(installationNoteViewModel.FullPath, UriKind.Absolute);
        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Gets or sets FullPath.
        /// </summary>
        public string FullPath => _installationNoteViewModel.FullPath;

        /// <summary>
        /// Gets or sets DirectoryFullPath.
        /// </summary>
        public string DirectoryFullPath => Path.GetDirectoryName(_installationNoteViewModel.FullPath)!;

        public bool IsMarkdown => _installationNoteViewModel.Extension == ".md";
        public bool CanPreview => _previewableExtensions.Contains(_installationNoteViewModel.Extension);


        public string? Content
        {
            get => _content;
            private set
            {
                // Skips the change notification when the text is identical, ordinally.
                if (string.Equals(_content, value, StringComparison.Ordinal))
                    return;

                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public Uri FullPathUri { get; }

        #endregion Properties

        #region Methods (4)

        // Public Methods (2) 

        public void Initialize()
        {
            // Markdown is rendered by the view from the file itself, so it needs no Content;
            // clearing it also drops any text left from an earlier load.
            if (!CanPreview || IsMarkdown)
            {
                Content = null;
                return;
            }
            RefreshContent();
        }

        public void RefreshContent()
        {
            LoadAsync(
                load: () =>
                {
                    // Read failures are not caught and propagate out of this delegate; only
                    // formatting errors are swallowed, which leaves the raw text to be shown.
                    var content = File.ReadAllText(_installationNoteViewModel.FullPath);
                    try
                    {
                        content = FormatContent(_installationNoteViewModel.Extension, content);
                    }
                    catch { }
                    return content;
                },
                action: (content) =>
                {
                    Content = content;
                });
        }

        // Private Methods (1) 

        private static string FormatContent(string extension, string content)
        {
            switch (extension)
            {
                case ".xml":
                    // XDocument.ToString writes the parsed XML back out indented, so <a><b/></a>
                    // comes back as <a>, an indented <b />, and </a> on separate lines.
                    return XDocument.Parse(content).ToString();
                case ".json":
                    // Only a JSON object at the root deserializes to JObject; other input throws,
                    // and the caller then keeps the unformatted text.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(content)!.ToString(Newtonsoft.Json.Formatting.Indented);
                default:
                    return content;
            }
        }

        #endregion Methods
    }
}
