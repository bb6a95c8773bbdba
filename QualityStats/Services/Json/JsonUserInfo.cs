using System;
using System.Runtime.Serialization;

namespace QualityStats.Services.Json
{
    /// <summary>
    /// These three identifiers are sent as user_info. Any left null is still written as a JSON
    /// null.
    /// </summary>
    [DataContract]
    [Serializable]
    internal sealed class JsonUserInfo
    {
        /// <summary>
        /// The Device GUID
        /// </summary>
        [DataMember(Name = "u_uid")]
        public string u_uid { get; set; }

        /// <summary>
        /// The Client ID
        /// </summary>
        [DataMember(Name = "u_lid")]
        public string u_lid { get; set; }

        /// <summary>
        /// The Session ID
        /// </summary>
        [DataMember(Name = "u_sid")]
        public string u_sid { get; set; }
    }
}
