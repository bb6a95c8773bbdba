using System;

namespace QualityStats.Services.ConversionManager
{
    /// <summary>
    /// One conversion table; TableData holds "id,name" pairs separated by ';'.
    /// </summary>
    [Serializable()]
    public class ConversionData
    {
        public string TableName { get; set; }
        public string TableData { get; set; }
    }
}
