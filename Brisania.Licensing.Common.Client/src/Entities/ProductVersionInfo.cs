/*
 * Holds a four-part product version, either read from a dotted string or copied from the server's
 * ProductVersion, and prints it back in the same dotted form.
 */
using System.Linq;
using Brisania.Licensing.LicenseServerClient.LicenseServer;

namespace Brisania.Licensing.Common.Client.Entities
{
    public class ProductVersionInfo
    {
        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }
        public int Revision { get; }

        /// <summary>
        /// Reads a version as major.minor.build.revision; missing parts are 0
        /// </summary>
        public ProductVersionInfo(string version)
        {
            // Four zeros are appended so that short strings still fill all four parts: "2.5" gives
            // 2, 5, 0, 0. Parts past the fourth are ignored, and any part that is not an integer,
            // including an empty one, makes int.Parse throw.
            int[] parts = version.Split('.').Select(int.Parse).Concat(new int[4]).ToArray();
            Major = parts[0];
            Minor = parts[1];
            Build = parts[2];
            Revision = parts[3];
        }

        /// <summary>
        /// The server's Beta flag is not kept.
        /// </summary>
        public ProductVersionInfo(ProductVersion productVersion)
        {
            Major = productVersion.Major;
            Minor = productVersion.Minor;
            Build = productVersion.Build;
            Revision = productVersion.Revision;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
        }
    }
}
