// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
// Extension methods on framework types; in System (and System.Linq) because the calling files import nothing of the maker's.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        public static string EmptyAsNull(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>Replaces until the old value no longer occurs (e.g. "\\\" to "\").</summary>
        public static string ReplaceRepeatedly(this string value, string oldValue, string newValue)
        {
            while (value.Contains(oldValue))
            {
                value = value.Replace(oldValue, newValue);
            }
            return value;
        }

        public static string Replace(this string value, char[] oldChars, char newChar)
        {
            return new string(value.Select(c => oldChars.Contains(c) ? newChar : c).ToArray());
        }

        public static string Remove(this string value, string text)
        {
            return value.Replace(text, string.Empty);
        }

        public static string Remove(this string value, char[] chars)
        {
            return new string(value.Where(c => !chars.Contains(c)).ToArray());
        }

        public static T ToEnum<T>(this string value) where T : struct
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>The first exception down the inner exceptions that is not a TException wrapper.</summary>
        public static Exception Skip<TException>(this Exception exception) where TException : Exception
        {
            while (exception is TException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }

        /// <summary>The messages of the exception and its inner exceptions, one a line.</summary>
        public static string Summary(this Exception exception)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
            return string.Join(Environment.NewLine, messages.Distinct());
        }
    }

    public static class CollectionExtensions
    {
        public static string Join<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }

        public static Queue<T> ToQueue<T>(this IEnumerable<T> source)
        {
            return new Queue<T>(source);
        }

        public static void Remove<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source.Where(predicate).ToList())
            {
                source.Remove(item);
            }
        }

        public static void Set<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }

    public static class FileInfoExtensions
    {
        public static string NameWithoutExtension(this FileInfo file)
        {
            return Path.GetFileNameWithoutExtension(file.Name);
        }
    }

    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }
    }
}

namespace System.Linq
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
