/*
 * Attribute for fields, such as enum members, holding one arbitrary value; AppPoolNetClrVersion
 * uses it for IIS strings.
 */
using System;

namespace Brisania.Licensing.Common.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class IisValueAttribute : Attribute
    {
        public object Value { get; }

        public IisValueAttribute(object value)
        {
            Value = value;
        }
    }
}
