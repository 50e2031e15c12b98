using System.ComponentModel;

namespace Brisania.Licensing.Common.Models.Constants
{
    /// <summary>
    /// Represents the various managed-pipeline modes supported by IIS 7.0. 
    /// </summary>
    public enum AppPoolManagedPipelineMode
    {
        /// <summary>
        /// Indicates an integrated managed-pipeline mode.
        /// </summary>
        [Description("Integrated")]
        Integrated,

        /// <summary>
        /// Indicates a classic managed-pipeline mode.
        /// </summary>
        [Description("Classic")]
        Classic
    }
}
