using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Telrevex.Mapping
{
    /// <summary>
    /// Reads the mapping interface (MappingInterface.xml): the Windows languages (by their three-letter name,
    /// as in the user's sLanguage setting) and the eGather operating systems, with the codes the update
    /// catalog and the package descriptors use for them.
    /// </summary>
    public class MappingParser
    {
        private Dictionary<string, LanguageMapping> languages = new Dictionary<string, LanguageMapping>(StringComparer.OrdinalIgnoreCase);
        private OSMappingList oss = new OSMappingList();

        public MappingParser(Stream mappingInterface)
        {
            if (mappingInterface == null)
            {
                throw new ArgumentNullException("mappingInterface", "The mapping interface was not found");
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(mappingInterface, settings))
            {
                doc.Load(reader);
            }
            foreach (XmlElement language in doc.SelectNodes("//Language"))
            {
                string lps = Text(language, "LPS");
                string quest = Text(language, "Quest");
                languages[Text(language, "TLA")] = new LanguageMapping(quest != null ? quest : lps, lps);
            }
            foreach (XmlElement os in doc.SelectNodes("//OS"))
            {
                oss.Add(new OSMapping(Text(os, "Tvtia"), Text(os, "Quest"), Text(os, "PCDPackSpec")));
            }
        }

        public Dictionary<string, LanguageMapping> Languages
        {
            get { return languages; }
        }

        public OSMappingList OSs
        {
            get { return oss; }
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? null : node.InnerText.Trim();
        }
    }
}
