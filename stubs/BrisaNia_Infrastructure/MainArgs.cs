// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
using System;
using System.ComponentModel;
using System.Linq;

namespace BrisaNia_Infrastructure
{
    /// <summary>The program's command line: keys start with <see cref="KeyPrefix"/>, a key's value is the argument after it.</summary>
    public static class MainArgs
    {
        public const char KeyPrefix = '/';

        private static readonly string[] Args = Environment.GetCommandLineArgs().Skip(1).ToArray();

        public static bool HasKey(string key)
        {
            return IndexOf(key) >= 0;
        }

        /// <summary>The value after the key, converted to T; an empty value when the key has none, default when the key is missing.</summary>
        public static T GetValue<T>(string key)
        {
            var index = IndexOf(key) + 1;
            if (index == 0)
            {
                return default(T);
            }
            var value = index >= Args.Length || Args[index].StartsWith(KeyPrefix.ToString()) ? string.Empty : Args[index];
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }

        private static int IndexOf(string key)
        {
            return Array.FindIndex(Args, x => string.Equals(x, KeyPrefix + key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
