/*
 * Returns the first custom attribute of type T on a type, or default(T) when the type has none.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Brisania.Licensing.Common.Client.Infrastructure
{
    internal static class Extensions
    {
        public static T GetCustomAttribute<T>(this Type type, bool inherit = false)
        {
            return type.GetCustomAttributes(typeof(T), inherit).Select(x => (T)x).FirstOrDefault();
        }
    }
}
