/*
 * Reads the IisValueAttribute on an AppPoolNetClrVersion member and returns its Value, cast to
 * string, for IIS.
 */
using Brisania.Licensing.Common.Models.Attributes;

namespace Brisania.Licensing.Common.Models.Constants
{
    public static class AppPoolNetClrVersionExtensions
    {
        public static string ToIisValue(this AppPoolNetClrVersion version)
        {
            return (string)version.GetAttribute<IisValueAttribute>().Value;
        }
    }
}
