/*
 * Converts objects to and from XML strings with XmlSerializer, working entirely in memory through
 * StringReader and StringWriter. Deserialize reports failure by returning default(T), while
 * exceptions from Serialize reach the caller.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Telrevex.DataTypes
{
    public static class XmlStringSerializer
    {
        /// <summary>
        /// Any failure, including null input, malformed XML or XML that does not match T, is caught
        /// and gives default(T), which is null for reference types, so callers must check the
        /// result.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            T result = default(T);
            try
            {
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                // With character checking off, characters outside the XML character range are read
                // instead of raising an error.
                xmlSettings.CheckCharacters = false;
                xmlSettings.IgnoreWhitespace = true;

                using (StringReader stringReader = new StringReader(xml))
                {
                    using (XmlReader reader = XmlReader.Create(stringReader, xmlSettings))
                    {

                        XmlSerializer ser = new XmlSerializer(typeof(T));
                        result = (T)ser.Deserialize(reader);


                    }
                }

            }
            catch (Exception)
            {
                return default(T);
             }
            return result;
        }
        public static string Serialize<T>(T instance)
        {
            String serializeContent = null;
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.OmitXmlDeclaration = false;
            // Line breaks inside text and attribute values are written as character entities so
            // they come back unchanged when the XML is parsed again.
            xmlSettings.NewLineHandling = NewLineHandling.Entitize;
            xmlSettings.Encoding = new UTF8Encoding(false);
            
            using (StringWriter strWriter = new StringWriter())
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                using (XmlWriter writer = XmlWriter.Create(strWriter, xmlSettings))
                {
                    ser.Serialize(writer, instance);
                }

                serializeContent = strWriter.ToString();
            }

            return serializeContent;
            
        }
    }
}
