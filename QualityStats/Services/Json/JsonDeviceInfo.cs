using System;
using System.Runtime.Serialization;

namespace QualityStats.Services.Json
{
    /// <summary>
    /// Provides structure for device data
    /// </summary>
    [DataContract]
    [Serializable]
    internal sealed class JsonDeviceInfo
    {
        /// <summary>
        /// The operating system family 
        /// </summary>
        [DataMember(Name = "d_os")]
        public string d_os { get; set; }

        /// <summary>
        /// The operating system version
        /// </summary>
        [DataMember(Name = "d_osver")]
        public string d_osver { get; set; }

        /// <summary>
        /// The Local Language e.g. en
        /// </summary>
        [DataMember(Name = "d_lang")]
        public string d_lang { get; set; }

        /// <summary>
        /// The Geographic Region e.g. en-us
        /// </summary>
        [DataMember(Name = "d_geo")]
        public string d_geo { get; set; }

        /// <summary>
        /// The brand of the system e.g. Evritra
        /// </summary>
        [DataMember(Name = "d_brand")]
        public string d_brand { get; set; }

        /// <summary>
        /// The sub brand e.g Think
        /// </summary>
        [DataMember(Name = "d_subbrand")]
        public string d_subbrand { get; set; }

        /// <summary>
        /// The device description
        /// </summary>
        [DataMember(Name = "d_fam")]
        public string d_fam { get; set; }

        /// <summary>
        /// The Model Type Machine e.g 6222BA4
        /// </summary>
        [DataMember(Name = "d_mtm")]
        public string d_mtm { get; set; }

        /// <summary>
        /// The Device Identity
        /// </summary>
        [DataMember(Name = "d_id")]
        public string d_id { get; set; }

        /// <summary>
        /// The Device Time e.g 1234567891011
        /// </summary>
        [DataMember(Name = "d_time")]
        public string d_time { get; set; }
    }
}
