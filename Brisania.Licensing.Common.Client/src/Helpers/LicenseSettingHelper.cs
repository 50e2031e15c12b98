using System.IO;
using Brisania.Licensing.Common.Utils;

namespace Brisania.Licensing.Common.Client.Helpers
{
    public static class LicenseSettingHelper
    {
        /// <summary>
        /// Reads the settings file, or gives new settings when there is none yet
        /// </summary>
        public static T Initialize<T>(string path) where T : new()
        {
            // A missing file gives default settings; a file that exists is always deserialized.
            if (!File.Exists(path))
            {
                return new T();
            }
            return LicenseSerialization.Deserialize<T>(path);
        }
    }
}
