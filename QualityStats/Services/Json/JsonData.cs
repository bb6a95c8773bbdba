using System;
using System.Runtime.Serialization;

namespace QualityStats.Services.Json
{
    /// <summary>
    /// This is the top-level payload: one device, user and app block travels with an array of
    /// events. Null members are still written as JSON null, because EmitDefaultValue keeps its
    /// default of true.
    /// </summary>
    [DataContract]
    [Serializable]
    internal sealed class JsonData
    {
        /// <summary>
        /// The Quality Stats SDK Version
        /// </summary>
        [DataMember(Name = "sdk_ver")]
        public string sdk_ver { get; set; }

        /// <summary>
        /// The results of the device information collection process
        /// </summary>
        [DataMember(Name = "device_info")]
        public JsonDeviceInfo device_info { get; set; }

        /// <summary>
        /// Specifies the ID's that distinctly identify this user
        /// </summary>
        [DataMember(Name = "user_info")]
        public JsonUserInfo user_info { get; set; }

        /// <summary>
        /// Specifies the information about the consumer app
        /// </summary>
        [DataMember(Name = "app_info")]
        public JsonAppData app_info { get; set; }

        /// <summary>
        /// Json Array of applicable events reported in a single payload
        /// </summary>
        [DataMember(Name = "events")]
        public JsonEventData[] events { get; set; }
    }
}
