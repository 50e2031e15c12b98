/*
 * Lists a product's installation notes as steps and keeps which of them were executed. Refresh
 * walks every file under the installation's notes folder and matches it by relative path against
 * the marks saved in a JSON file per installation. On first sight it decides whether the note
 * applies, and that choice is saved with the marks. Only the saved entries that apply become
 * Steps, sorted by file date. Save writes the known entries back, so Refresh must run first to
 * load them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Utils;
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using Newtonsoft.Json;

namespace GalbeLia.Controls.Product
{
    /// <summary>
    /// The installation notes a product ships in the folder <see cref="NotesFolder"/> of its installation, a subfolder named after an
    /// <see cref="InstallationNoteCondition"/> telling when its notes apply; their executed marks are kept per installation.
    /// </summary>
    public class ProductInstallationStepsViewModel : ControlViewModelBase
    {
        #region Fields (3)

        /// <summary>
        /// The same folder name is used inside the installation and under the updater root for the
        /// marks files.
        /// </summary>
        public const string NotesFolder = "InstallationNotes";

        private readonly ProductViewModel _product;
        /// <summary>
        /// Holds every note ever seen, including those that do not apply, so they stay out of Steps
        /// across refreshes.
        /// </summary>
        private List<InstallationStep> _knownSteps;

        #endregion Fields

        #region Constructors (1)

        public ProductInstallationStepsViewModel(ProductViewModel product) : base(product)
        {
            _product = product;
            // Starts empty so that HasPendingSteps can be read before the first Refresh.
            Steps = new InstallationStep[0];
        }

        #endregion Constructors

        #region Properties (3)

        public InstallationStep[] Steps { get; private set; }

        public bool HasPendingSteps => Steps.Any(x => !x.ExecutedAt.HasValue);

        /// <summary>
        /// For example, root\Updater\InstallationNotes\&lt;InstallationId&gt;.json, so each
        /// installation keeps its own marks.
        /// </summary>
        private string MarksPath => Path.Combine(DefaultDirectories.GetRoot(), "Updater", NotesFolder, _product.InstallationId + ".json");

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        /// <summary>
        /// Reads the notes again; a note seen for the first time is a step when its condition fits the installation (new or updated) it came with.
        /// </summary>
        public void Refresh(bool isNewInstallation)
        {
            _knownSteps = File.Exists(MarksPath) ? JsonConvert.DeserializeObject<List<InstallationStep>>(File.ReadAllText(MarksPath)) : new List<InstallationStep>();
            var directory = _product.DirectoryFullPath;
            var notesDirectory = Path.Combine(directory, NotesFolder);
            var steps = new List<InstallationStep>();
            var newSteps = false;

            foreach (var path in Directory.Exists(notesDirectory) ? Directory.GetFiles(notesDirectory, "*", SearchOption.AllDirectories) : new string[0])
            {
                // Cuts the product directory and the leading separator, giving a key such as
                // InstallationNotes\InstallOnly\x.txt.
                var relativePath = path.Substring(directory.Length).TrimStart(Path.DirectorySeparatorChar);
                // Paths are compared ignoring case; two saved entries matching the same path make
                // SingleOrDefault throw.
                var step = _knownSteps.SingleOrDefault(x => string.Equals(x.RelativePath, relativePath, StringComparison.OrdinalIgnoreCase));
                // The condition is the name of the file's own folder; when that name is not a
                // member (a file directly in the notes folder), TryParse leaves the enum's default
                // value.
                Enum.TryParse(Path.GetFileName(Path.GetDirectoryName(path)), true, out InstallationNoteCondition condition);

                if (step == null)
                {
                    // InstallAndUpdate always applies; otherwise it applies when being InstallOnly
                    // equals being new, e.g. InstallOnly on a new installation gives true==true,
                    // while any other condition applies only on an update.
                    step = new InstallationStep { RelativePath = relativePath, Applies = condition == InstallationNoteCondition.InstallAndUpdate || (condition == InstallationNoteCondition.InstallOnly) == isNewInstallation };
                    _knownSteps.Add(step);
                    newSteps = true;
                }

                // These four values are not saved, so they are recomputed from the file on each
                // refresh.
                step.Name = Path.GetFileNameWithoutExtension(path);
                step.Extension = Path.GetExtension(path).ToLower();
                step.Date = File.GetLastWriteTime(path);
                step.Condition = condition;

                if (step.Applies)
                {
                    steps.Add(step);
                }
            }

            // Marks are only rewritten when an entry was added, since nothing else changed them
            // here.
            if (newSteps)
            {
                Save();
            }

            Steps = steps.OrderBy(x => x.Date).ThenBy(x => x.Name).ToArray();
            OnPropertyChanged(nameof(Steps));
            // HasPendingSteps derives from Steps, so it is announced too.
            OnPropertyChanged(nameof(HasPendingSteps));
        }

        /// <summary>
        /// Keeps the executed marks of the steps.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MarksPath));
            File.WriteAllText(MarksPath, JsonConvert.SerializeObject(_knownSteps, Formatting.Indented));
            // Callers change marks through MarkAsExecuted and then Save, so the pending state is
            // announced here.
            OnPropertyChanged(nameof(HasPendingSteps));
        }

        #endregion Methods

        /// <summary>
        /// Opt-in: only the members marked JsonProperty go into the marks file.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class InstallationStep
        {
            [JsonProperty]
            public string RelativePath { get; set; }

            [JsonProperty]
            public bool Applies { get; set; }

            /// <summary>
            /// Json.NET can set this private setter because the property carries JsonProperty.
            /// </summary>
            [JsonProperty]
            public DateTime? ExecutedAt { get; private set; }

            [JsonProperty]
            public string ExecutedBy { get; private set; }

            public string Name { get; set; }

            public string Extension { get; set; }

            public DateTime? Date { get; set; }

            public InstallationNoteCondition Condition { get; set; }

            /// <summary>
            /// Sets or clears the mark in memory only; Save must follow to keep it.
            /// </summary>
            public void MarkAsExecuted(bool executed)
            {
                ExecutedAt = executed ? DateTime.Now : (DateTime?)null;
                ExecutedBy = executed ? Environment2.FullUsername : null;
            }
        }
    }
}
