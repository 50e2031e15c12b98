using System;

namespace Brisania.Licensing.Common.Utils
{
    public static class Environment2
    {
        /// <summary>
        /// Gets the user name with its domain: domain\user
        /// </summary>
        public static string FullUsername
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }
    }
}
