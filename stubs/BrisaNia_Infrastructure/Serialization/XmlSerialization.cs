// Stand-in for the maker's BrisaNia_Infrastructure library, which is not available: a small working replacement with only the members this product calls.
using System;
using System.IO;
using System.Xml.Serialization;

namespace BrisaNia_Infrastructure.Serialization
{
    public static class XmlSerialization
    {
        public static string SerializeToString(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static void Serialize(string path, object value, Type type)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(type).Serialize(stream, value);
            }
        }

        public static T Deserialize<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
