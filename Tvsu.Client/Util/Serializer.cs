/*
 * Converts objects to and from XML strings with XmlSerializer. The public Serializer class only
 * forwards to the internal XmlStringSerializer, which holds the reader and writer settings.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Tvsu.Util
{
    public static class Serializer
    {
        public static T Deserialize<T>(string xml)
        {
            return XmlStringSerializer.Deserialize<T>(xml);
        }

        public static string Serialize<T>(T instance)
        {
            return XmlStringSerializer.Serialize<T>(instance);
        }
    }

    static class XmlStringSerializer
    {
        #region Public Methods

        public static T Deserialize<T>(string xml)
        {
            var result = default(T);

            // DTDs are skipped and no resolver is set, so external references are not followed.
            // Character checking is off, so characters that are not valid in XML do not stop the
            // read.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                CheckCharacters = false,
                IgnoreWhitespace = true
            };

            using (var strReader = new StringReader(xml))
                {
                    using (XmlReader xmlReader = XmlReader.Create(strReader, settings))
                    {
                       
                        XmlSerializer ser = new XmlSerializer(typeof(T));
                        result = (T)ser.Deserialize(xmlReader);
                
                    }
                }
           
            return result;
        }
    

        #endregion Public Methods

        #region Internal Methods

        internal static string Serialize<T>(T instance)
        {
            var result = (string)null;

            // Output is indented and starts with an XML declaration. Line breaks in content are
            // written as character entities. The UTF-8 encoding writes no byte-order mark, but
            // because the target is a StringWriter, the declaration takes that writer's encoding.
            var writerSettings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = false,
                NewLineHandling = NewLineHandling.Entitize,
                Encoding = new System.Text.UTF8Encoding(false, false),
            };

            using (var strWriter = new StringWriter())
            {
                var ser = new XmlSerializer(typeof(T));
                using (XmlWriter xmlWriter = XmlWriter.Create(strWriter, writerSettings))
                {
                 ser.Serialize(xmlWriter, instance);
                }

                // The XmlWriter is disposed first so that its buffered output is flushed into the
                // StringWriter before the text is read.
                result = strWriter.ToString();
            }

            return result;
        }

        #endregion Internal Methods
    }
}
