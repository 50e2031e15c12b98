/*
 * Converts a bound value into whether it equals the binding's converter parameter. It works one
 * way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GalbeLia.ValueConverters
{
    public class EqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value matches only a null parameter.
                return parameter == null;
            }
            else if (value is bool || value is short || value is int || value is double || value is long || value is DateTime)
            {
                // These types compare by their invariant text, since a XAML parameter is usually a
                // string. For example, int 3 matches "3", true matches "True", and 2.5 matches
                // "2.5".
                return string.Format(CultureInfo.InvariantCulture, "{0}", value) == string.Format(CultureInfo.InvariantCulture, "{0}", parameter);
            }
            else
            {
                // Other types use their own Equals, so an enum value does not match a string
                // parameter of the same name.
                return value.Equals(parameter);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
