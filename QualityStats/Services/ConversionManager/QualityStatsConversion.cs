using System;
using System.Xml.Serialization;

namespace QualityStats.Services.ConversionManager
{
    /// <summary>
    /// The conversion file (&lt;app&gt;-&lt;version&gt;.xml): a list of named tables.
    /// </summary>
    [Serializable()]
    [XmlRoot("QualityStatsConversion")]
    public class QualityStatsConversion
    {
        [XmlArray("ConversionList")]
        [XmlArrayItem("ConversionData", typeof(ConversionData))]
        public ConversionData[] ConversionList { get; set; }
    }
}
