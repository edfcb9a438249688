using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Fenlalio.CommonLibrary.Helpers
{
    public static class XmlHelper
    {
        public static string SerializeEntityToXML<T>(T entity)
        {
            return SerializeEntityToXML(entity, null, new XmlWriterSettings());
        }

        /// <summary>
        /// Serializes the entity with XmlSerializer, its elements in the given default namespace.
        /// </summary>
        public static string SerializeEntityToXML<T>(T entity, string defaultNamespace, XmlWriterSettings settings)
        {
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, settings))
                {
                    new XmlSerializer(typeof(T), defaultNamespace).Serialize(xmlWriter, entity);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an entity written by SerializeEntityToXML, taking the default namespace from
        /// its root element.
        /// </summary>
        public static T DeserializeEntityFromXML<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                return (T)new XmlSerializer(typeof(T), reader.NamespaceURI).Deserialize(reader);
            }
        }
    }

    public static class CommonCultureHelper
    {
        public static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    }
}
