/*
 * Lookup helpers over IIS ServerManager objects. The Find methods return null when nothing
 * matches; the Get methods wrap them and throw ValidationException with the missing name.
 * SingleOrDefault also throws when more than one item shares the name or path. GetPhysicalPath
 * reads the folder of a site's root application, and CleanupApplicationPath normalises an
 * application path.
 */
using System;
using System.Linq;
using Microsoft.Web.Administration;

namespace GalbeLia.Helper
{
    public static class ServerManagerExtensions
    {
        public static Site FindSite(this ServerManager serverManager, string name)
        {
            return serverManager.Sites.SingleOrDefault(x => x.Name == name);
        }

        public static Site GetSite(this ServerManager serverManager, string name)
        {
            Site item = serverManager.FindSite(name);
            if (item == null)
                throw new ValidationException("Site '" + name + "' was not found.");
            return item;
        }

        public static ApplicationPool FindApplicationPool(this ServerManager serverManager, string name)
        {
            return serverManager.ApplicationPools.SingleOrDefault(x => x.Name == name);
        }

        public static ApplicationPool GetApplicationPool(this ServerManager serverManager, string name)
        {
            var item = serverManager.FindApplicationPool(name);
            if (item == null)
                throw new ValidationException("Application Pool '" + name + "' was not found.");
            return item;
        }

        public static Application FindApplication(this Site site, string path)
        {
            return site.Applications.SingleOrDefault(x => x.Path == path);
        }

        public static Application GetApplication(this Site site, string path)
        {
            var application = site.FindApplication(path);
            if (application == null)
                throw new ValidationException("Application '" + path + "' was not found.");
            return application;
        }

        /// <summary>
        /// Null when the site has no root application or that application has no root virtual
        /// directory.
        /// </summary>
        public static string GetPhysicalPath(this Site site)
        {
            var rootApp = site.Applications.SingleOrDefault(x => x.Path == "/");
            if (rootApp == null)
                return null;
            return rootApp.VirtualDirectories.SingleOrDefault(x => x.Path == "/")?.PhysicalPath;
        }

        /// <summary>
        /// Removes every space and trims slashes at both ends, so " /my app/ " becomes "myapp";
        /// null stays null.
        /// </summary>
        public static string CleanupApplicationPath(this string value)
        {
            return value?.Replace(" ", string.Empty).Trim('/');
        }
    }
}
