/*
 * Pairs each CLR version choice with a display Description and the IisValue string that ToIisValue
 * returns.
 */
using System.ComponentModel;
using Brisania.Licensing.Common.Models.Attributes;

namespace Brisania.Licensing.Common.Models.Constants
{
    public enum AppPoolNetClrVersion
    {
        [Description("v4.0"), IisValue("v4.0")] V40,
        [Description("v2.0"), IisValue("v2.0")] V20,
        [Description("No Managed Code"), IisValue("")] NoManagedCode
    }
}
