/*
 * Turns a value of any type that XmlSerializer can handle into an XML string and back, such as
 * CellData, whose fields are written as attributes.
 */
using System.IO;
using System.Xml.Serialization;

namespace Mivalix.PipeInfector {
    public static class XMLSerializer {
        public static string Serialize<T>(T value) {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter()) {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml) {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml)) {
                // On malformed XML, or XML whose root does not match T, XmlSerializer throws
                // InvalidOperationException.
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
