using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brisania.Licensing.Common.Models;

namespace Brisania.Licensing.Common.Utils.Models
{
    /// <summary>
    /// A member of an enum with its description, e.g. for a list to choose from
    /// </summary>
    public class EnumItem
    {
        /// <summary>
        /// Holds the member's name as a string or the boxed enum value, depending on valueAsName.
        /// </summary>
        public object Value { get; }

        public string Description { get; }

        public EnumItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        /// <summary>
        /// Lists and combo boxes that call ToString show the description.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Lists the members of an enum with their [Description] (their name when they have none)
        /// </summary>
        /// <param name="valueAsName">true: the value is the member's name, as kept in string properties; false: the enum value itself</param>
        public static List<EnumItem> GetList<T>(bool valueAsName) where T : struct, Enum
        {
            // Enum.GetValues returns the members sorted by their value, not in the order they are
            // declared.
            return Enum.GetValues(typeof(T)).Cast<Enum>()
                .Select(x => new EnumItem(valueAsName ? (object)x.ToString() : x, x.GetAttribute<DescriptionAttribute>()?.Description ?? x.ToString()))
                .ToList();
        }
    }
}
