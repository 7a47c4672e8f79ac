// Stand-in for the maker's serialization library: XML on System.Xml.Serialization, JSON on
// System.Text.Json.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Braroro.Elvovia.Libs.Serialization
{
    /// <summary>
    /// XML is written through an XmlWriter into memory and decoded with the same encoding, so the
    /// declaration names it; JSON goes straight to System.Text.Json.
    /// </summary>
    public interface IXmlSerializer
    {
        string Serialize(object value, Encoding encoding, XmlSerializerNamespaces namespaces);
        T Deserialize<T>(string xml);
    }

    public interface IJsonSerializer
    {
        T Deserialize<T>(string json);
    }

    public class XmlSerializer : IXmlSerializer
    {
        public string Serialize(object value, Encoding encoding, XmlSerializerNamespaces namespaces)
        {
            // No byte order mark, so the text can be read back as a string.
            encoding = encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding;
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = encoding }))
            {
                new System.Xml.Serialization.XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            return encoding.GetString(stream.ToArray());
        }

        public T Deserialize<T>(string xml)
        {
            using var reader = new StringReader(xml);
            return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    public class JsonSerializer : IJsonSerializer
    {
        public T Deserialize<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json);
    }
}
