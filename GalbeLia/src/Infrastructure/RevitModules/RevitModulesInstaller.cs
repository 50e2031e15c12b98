/*
 * Keeps a Revit .addin manifest in line with the modules licensed for one year-specific
 * installation. Installed and Updated read the licensed module codes and pass them to
 * SetModuleCodes, while Uninstalled passes null. SetModuleCodes loads a template manifest from the
 * product root and takes the year from the product code. If Revit's ProgramData add-ins folder for
 * that year exists, SaveBrisaNiaAddin writes a manifest listing only the licensed template
 * add-ins, or deletes existing manifests when none are licensed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brisania.Licensing.Common.Client;
using Brisania.Licensing.Common.Client.Infrastructure;
using BrisaNia_Infrastructure.Serialization;

// ReSharper disable once CheckNamespace
namespace GalbeLia.Infrastructure.RevitModules
{
    /// <summary>
    /// The XML shape is a root element holding repeated AddIn elements, used both for the template
    /// and for the written manifest.
    /// </summary>
    [Serializable]
    public class RevitAddIns
    {
        [XmlElement("AddIn")]
        public RevitAddIn[] AddIns { get; set; }
    }

    [Serializable, XmlType(TypeName = "AddIn")]
    public class RevitAddIn
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string FullClassName { get; set; }

        [XmlElement]
        public string Assembly { get; set; }

        [XmlElement]
        public string AddInId { get; set; }

        [XmlElement]
        public string VendorId { get; set; }

        /// <summary>
        /// Code links a template entry to a module code. It is not copied into the written entries,
        /// so it stays null there and is left out of the output.
        /// </summary>
        [XmlElement]
        public string Code { get; set; }
    }

    public class RevitModulesInstaller : IProductInstaller
    {
        public const string PRODUCTCODE = "RevitModules";

        private const string AddinFilename = "BrisaNia.addin";

        public string ProductCode => PRODUCTCODE;

        public bool UpdateInstallation => true;

        public void Installed(Installation installation)
        {
            int.TryParse(installation.ProductCode.Substring(installation.ParentProductCode?.Length ?? 0), out var year);
            // Installation and update take the same path.
            Updated(installation);
        }

        public void Updated(Installation installation)
        {
            // Only the module codes, which are the dictionary keys, are used.
            var moduleCodes = Licensing.GetLicensedModules(PRODUCTCODE).Select(x => x.Key).ToArray();
            SetModuleCodes(installation, moduleCodes);
        }

        public void Uninstalled(Installation installation)
        {
            // With null codes, no add-ins are selected, so any existing manifests are deleted.
            SetModuleCodes(installation, null);
        }

        private static void SetModuleCodes(Installation installation, string[] moduleCodes)
        {
            string root = DefaultDirectories.GetRoot(installation.ProductCode);

            var templateFile = Path.Combine(root, "Addins", "template.addin");

            // With no template file, or a template with no entries, nothing is written or deleted,
            // and any existing manifest stays as it is.
            if (!File.Exists(templateFile))
                return;

            var templateRevitAddins = XmlSerialization.Deserialize<RevitAddIns>(templateFile);
            if (templateRevitAddins.AddIns == null)
                return;

            var yearBin = Path.Combine(root, "bin");

            var programDataAddinsDir = System.Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\Autodesk\\Revit\\Addins");
            var appDataAddinsDir = System.Environment.ExpandEnvironmentVariables("%APPDATA%\\Autodesk\\Revit\\Addins");

            if (installation.ParentProductCode != null)
            {
                // The year is the product code's suffix after the parent code: "RevitModules2022"
                // with parent "RevitModules" gives "2022". Installations without a parent code are
                // skipped.
                var year = installation.ProductCode.Substring(installation.ParentProductCode.Length);

                // The year folder is checked only under ProgramData. The AppData folder serves
                // only as a fallback target.
                if (Directory.Exists(Path.Combine(programDataAddinsDir, year)))
                {
                    SaveBrisaNiaAddin(PRODUCTCODE, Path.Combine(programDataAddinsDir, year), Path.Combine(appDataAddinsDir, year), yearBin, templateRevitAddins, moduleCodes);
                }
            }
        }

        private static void SaveBrisaNiaAddin(string productCode, string programDataAddinsDir, string appDataAddinsDir, string yearBin, RevitAddIns templateRevitAddins, string[] moduleCodes)
        {
            var revitAddins = new List<RevitAddIn>();

            if (moduleCodes != null)
            {
                var generalAccessCode = Licensing.GetProductGeneralAccessCode(productCode);

                // IMPORTANT --> Change the sequence of addins for loading 'Algemeen'-addin (if there is one) first.
                var moduleCodesList = moduleCodes.ToList();
                // If either the common or the product-specific general access code is licensed,
                // both are removed and the common code is put first. This way, template entries
                // coded with the common code match even when only the product-specific code was
                // licensed.
                if (moduleCodesList.Contains(Licensing.GeneralAccessCode) || moduleCodesList.Contains(generalAccessCode))
                {
                    moduleCodesList.Remove(Licensing.GeneralAccessCode);
                    moduleCodesList.Remove(generalAccessCode);
                    moduleCodesList.Insert(0, Licensing.GeneralAccessCode);
                }

                // False sorts before true, so template entries with the common general access code
                // come first. OrderBy is stable, so the remaining entries keep their template
                // order, which is the order the manifest is written in.
                foreach (var templateAddin in templateRevitAddins.AddIns.OrderBy(x => x.Code != Licensing.GeneralAccessCode))
                {
                    // This is a membership test: template entries whose Code is not licensed are
                    // left out.
                    if (moduleCodesList.SingleOrDefault(x => x == templateAddin.Code) != null)
                    {
                        revitAddins.Add(new RevitAddIn()
                        {
                            Type = "Application",
                            Name = templateAddin.Name,
                            FullClassName = templateAddin.FullClassName,
                            Assembly = Path.Combine(yearBin, templateAddin.Assembly),
                            AddInId = templateAddin.AddInId,
                            VendorId = "BrisaNia BVBA"
                        });
                    }
                }
            }

            // When nothing is licensed, the manifest is deleted from both the ProgramData and the
            // AppData folders.
            if (!revitAddins.Any())
            {
                var file = Path.Combine(programDataAddinsDir, AddinFilename);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                file = Path.Combine(appDataAddinsDir, AddinFilename);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return;
            }

            var processAddinFile = Path.Combine(programDataAddinsDir, AddinFilename);

            try
            {
                // An existing manifest is rewritten only when a freshly serialized temporary copy
                // differs from it as text, so an unchanged file is left untouched.
                if (File.Exists(processAddinFile))
                {
                    var tmp = processAddinFile + ".tmp";
                    XmlSerialization.Serialize(tmp, new RevitAddIns() { AddIns = revitAddins.ToArray() }, typeof(RevitAddIns));

                    var crntfile = File.ReadAllText(processAddinFile);
                    var src = File.ReadAllText(tmp);

                    if (crntfile != src)
                    {
                        File.Copy(tmp, processAddinFile, true);
                    }

                    File.Delete(tmp);
                }
                else
                {
                    XmlSerialization.Serialize(processAddinFile, new RevitAddIns() { AddIns = revitAddins.ToArray() }, typeof(RevitAddIns));
                }
            }
            catch
            {
                // Any exception while writing to ProgramData falls back to writing the manifest in
                // the user's AppData folder for that year. An exception raised there propagates to
                // the caller.
                processAddinFile = Path.Combine(appDataAddinsDir, AddinFilename);
                XmlSerialization.Serialize(processAddinFile, new RevitAddIns() { AddIns = revitAddins.ToArray() }, typeof(RevitAddIns));
            }
        }
    }
}
