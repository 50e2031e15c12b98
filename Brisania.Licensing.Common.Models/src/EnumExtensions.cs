/*
 * Reads an attribute of type T from an enum member's field, and returns null when the member has
 * none.
 */
using System;
using System.Linq;

namespace Brisania.Licensing.Common.Models
{
    public static class EnumExtensions
    {
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(T), false).Cast<T>().FirstOrDefault();
        }
    }
}
