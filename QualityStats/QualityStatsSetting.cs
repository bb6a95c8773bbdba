using System;
using System.Xml.Serialization;

namespace QualityStats
{
    [Serializable()]
    public class QualityStatsSetting
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }
        [XmlAttribute("KeyValue")]
        public string KeyValue { get; set; }
    }
}
