/*
 * Opens IIS configuration with ServerManager: first from applicationHost.config under the Windows
 * folder, then with the default constructor if that fails.
 */
using System;
using System.IO;
using Microsoft.Web.Administration;

namespace GalbeLia.Helper
{
    public static class ServerManagerHelper
    {
        public static ServerManager GetServerManager()
        {
            string appHostAbsPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\inetsrv\config\applicationHost.config");
            try
            {
                return new ServerManager(appHostAbsPath);
            }
            catch
            {
                Log.Error("Failed to initialize ServerManager using configuration file: {0}", appHostAbsPath);
                try
                {
                    return new ServerManager();
                }
                catch
                {
                    Log.Error("Failed to initialize ServerManager using default constructor");
                }
                // Both attempts failed; this rethrows the exception from the first constructor,
                // not the one from the second.
                throw;
            }
        }
    }
}
