using System;
using System.IO;
using System.Xml.Serialization;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// XML text of objects, written and read with the XmlSerializer.
    /// </summary>
    public static class ts_Serialization
    {
        public static string SerializeToXmlString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeFromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// False, with the default of T, when the text is empty or not an XML form of T.
        /// </summary>
        public static bool TryDeserializeFromXmlString<T>(string xml, out T value)
        {
            value = default(T);
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }

            try
            {
                value = DeserializeFromXmlString<T>(xml);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
