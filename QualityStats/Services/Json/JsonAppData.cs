using System;
using System.Runtime.Serialization;

namespace QualityStats.Services.Json
{
    /// <summary>
    /// The DataMember names fix the JSON keys, so renaming a property leaves the output unchanged
    /// while changing a Name changes it. Sent as app_info.
    /// </summary>
    [DataContract]
    [Serializable]
    internal sealed class JsonAppData
    {
        /// <summary>
        /// A unique identifier or GUID for your app
        /// </summary>
        [DataMember(Name = "a_key")]
        public string a_key { get; set; }

        /// <summary>
        /// The version of your app
        /// </summary>
        [DataMember(Name = "a_ver")]
        public string a_ver { get; set; }

        /// <summary>
        /// The name of the application. This information will be visible on dashboards and reports.
        /// Please use a lowercase, consistent name for your app.
        /// </summary>
        [DataMember(Name = "a_name")]
        public string a_name { get; set; }

        /// <summary>
        /// The channel identifier for this app plugin
        /// </summary>
        [DataMember(Name = "a_channel")]
        public string a_channel { get; set; }
    }
}
