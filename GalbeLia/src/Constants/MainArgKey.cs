/*
 * Defines the command-line switches as string constants, each with a Help attribute, and builds
 * the help text from them by reflection. Each switch gets one usage line with the prefix, its name
 * and an optional argument placeholder, followed by its description indented by four spaces.
 */
using System;
using System.Linq;
using System.Reflection;
using BrisaNia_Infrastructure;

namespace GalbeLia.Constants {
    public static class MainArgKey {
        [Help(null, "Runs without a window: messages go to the console")]
        public const string NoWindow = "nowindow";

        [Help(null, "Updates all installations")]
        public const string UpdateAll = "updateall";

        [Help("CODE", "Updates the installations of the product with this code")]
        public const string Update = "update";

        [Help("TEXT", "Updates the installations with this description")]
        public const string UpdateByDescription = "updatebydescription";

        /// <summary>
        /// The argument lists the accepted values, separated by |.
        /// </summary>
        [Help("production|beta|master", "The kind of version to update to")]
        public const string Type = "type";

        [Help(null, "Downloads and installs the version even when it is installed already")]
        public const string ForceUpdate = "forceupdate";

        [Help(null, "Updates the installations one after the other")]
        public const string NoParallel = "noparallel";

        [Help("PATH", "Starts this program when the update has ended")]
        public const string ExecuteAfterUpdate = "executeafterupdate";

        /// <summary>
        /// The argument joins a product code and a method name with a colon.
        /// </summary>
        [Help("CODE:Method", "Calls this method of the installer of the product with this code")]
        public const string Installer = "installer";

        [Help("CODE", "Installs the product with this code")]
        public const string Install = "install";

        [Help("CODE", "Updates the license with this activation code")]
        public const string ActivationCode = "activationcode";

        [Help(null, "Exits once started")]
        public const string ExitOnStartup = "exitonstartup";

        [Help(null, "Only updates the license")]
        public const string UpdateLicense = "updatelicense";

        [Help(null, "Run by the updater itself to replace its own files with a new version")]
        public const string UpdateSelf = "updateself";

        [Help(null, "Does not update the updater itself")]
        public const string NoUpdateSelf = "noupdateself";

        [Help(null, "Does not start the updater again after it has updated itself")]
        public const string NoRestartSelfAfterUpdate = "norestartselfafterupdate";

        /// <summary>
        /// Every const in this class needs a Help attribute. Without one, help is null and building
        /// the text throws NullReferenceException.
        /// </summary>
        public static string GetCommandLineHelpText() {
            // IsLiteral keeps only const fields. GetFields returns them in no guaranteed order, so
            // the help may not follow the declaration order.
            return typeof(MainArgKey).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsLiteral)
                .Select(field => {
                    var help = field.GetCustomAttribute<HelpAttribute>();
                    // For example, Update gives the prefix and "update CODE", then a new line with
                    // four spaces and its text. NoWindow has no argument, so nothing follows its
                    // name.
                    var usage = MainArgs.KeyPrefix + (string)field.GetRawConstantValue() + (help.Argument == null ? "" : " " + help.Argument);
                    return usage + Environment.NewLine + "    " + help.Text;
                })
                .Join(Environment.NewLine);
        }

        /// <summary>
        /// Private, so only this class can mark its switches. Argument is null for switches that
        /// take no value.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        private class HelpAttribute : Attribute {
            public HelpAttribute(string argument, string text) {
                Argument = argument;
                Text = text;
            }

            public string Argument { get; }

            public string Text { get; }
        }
    }
}
