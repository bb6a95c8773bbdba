namespace QualityStats.Services.Xml
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Xml;
    using Evritra.Tools.Logging;

    /// <summary>
    /// Class for serialization of Dictionary object to XML string
    /// </summary>
    public static class XmlString
    {
        /// <summary>
        /// Serializes a <see cref = "System.Collections.Generic.Dictionary{String, String}" /> instance to an equivalent Xml string.
        /// </summary>
        /// <param name = "dictionary">A <see cref = "System.Collections.Generic.Dictionary{String, String}" /> to be serialized.</param>
        /// <returns>The equivalent Xml representation of the supplied <see cref = "System.Collections.Generic.Dictionary{String, String}" /> object.</returns>
        public static string FromDictionary(Dictionary<string, string> dictionary)
        {
            return FromDictionary(dictionary, "root", false);
        }

        /// <summary>
        /// Serializes a <see cref = "System.Collections.Generic.Dictionary{String, String}" /> instance to an equivalent Xml string.
        /// </summary>
        /// <param name = "dictionary">A <see cref = "System.Collections.Generic.Dictionary{String, String}" /> to be serialized.</param>
        /// <param name = "rootName">The name of the root element to be used within the serialized string.</param>
        /// <param name = "indent">Indicates if serialized string should be indented.</param>
        /// <returns>The equivalent Xml representation of the supplied <see cref = "System.Collections.Generic.Dictionary{String, String}" /> object.</returns>
        public static string FromDictionary(Dictionary<string, string> dictionary, string rootName, bool indent)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            if (string.IsNullOrEmpty(rootName))
            {
                throw new ArgumentNullException("rootName", "Value cannot be null or an empty string");
            }

            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = indent };

            using (XmlWriter w = XmlWriter.Create(sb, settings))
            {
                if (w != null)
                {
                    w.WriteStartElement(string.IsNullOrEmpty(rootName) ? "root" : rootName);
                    WriteElements(w, dictionary);
                    w.WriteEndElement();
                    w.Flush();
                    w.Close();
                }
            }

            return sb.ToString();
        }

        private static void WriteElements(XmlWriter writer, Dictionary<string, string> dictionary)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            foreach (KeyValuePair<string, string> kvp in dictionary)
            {
                if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                {
                    writer.WriteElementString(kvp.Key, kvp.Value);
                }
            }
        }
    }
}
