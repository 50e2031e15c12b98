/*
 * Resolves the installer for a product code from a registry built on first use, under a lock,
 * holding one instance of each concrete IProductInstaller type in that interface's assembly. Codes
 * are stored and looked up in lower case. When the code itself is not registered, the lookup falls
 * back to the parent code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace GalbeLia.Infrastructure
{
    public static class ProductInstallerHelper
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, IProductInstaller> Installers = new Dictionary<string, IProductInstaller>();

        public static IProductInstaller GetProductInstaller(string productCode, string parentProductCode)
        {
            lock (Lock)
            {
                // The registry is filled only on the first call, while it is empty.
                if (!Installers.Any())
                {
                    var type = typeof(IProductInstaller);

                    foreach (var assemblyType in type.Assembly.GetTypes().Where(x=> !x.IsAbstract && type.IsAssignableFrom(x)).ToArray())
                    {
                        // Each installer type needs a public parameterless constructor, or
                        // Activator.CreateInstance throws.
                        IProductInstaller obj = (IProductInstaller)Activator.CreateInstance(assemblyType);

                        // Add throws if two installers have codes that are equal when lowercased.
                        Installers.Add(obj.ProductCode.ToLower(), obj);

                        if (obj.ProductCode.ToLower() == "BamInformationTool".ToLower())
                        {
                            // That installer is also registered under its code plus "extern", so
                            // both keys map to the same instance.
                            Installers.Add(obj.ProductCode.ToLower()+"extern", obj);
                        }
                    }
                }

                if (Installers.ContainsKey(productCode.ToLower()))
                {
                    return Installers[productCode.ToLower()];
                }

                // For example, an unregistered code "RevitModules2022" with parent "RevitModules"
                // resolves to the RevitModules installer. If neither code is registered, the
                // result is null.
                if (parentProductCode!=null && Installers.ContainsKey(parentProductCode.ToLower()))
                {
                    return Installers[parentProductCode.ToLower()];
                }

                return null;
            }
        }
    }
}
