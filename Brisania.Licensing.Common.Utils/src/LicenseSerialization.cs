/*
 * Reads and writes objects as data contract XML: indented files for settings, and a compact string
 * through SerializeToString.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Brisania.Licensing.Common.Utils
{
    public static class LicenseSerialization
    {
        public static void Serialize<T>(string path, T obj)
        {
            // The folder is created first because XmlWriter.Create cannot create missing
            // directories. An existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, obj);
            }
        }

        public static T Deserialize<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // T must be the type used to write the file, or ReadObject throws on the root
                // element name.
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Serializes without declaration or indentation: the same object always gives the same string
        /// </summary>
        public static string SerializeToString<T>(T obj)
        {
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, obj);
            }
            // The builder is read only after the writer is disposed, because disposing flushes its
            // buffered output.
            return builder.ToString();
        }
    }
}
