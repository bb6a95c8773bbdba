using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QualityStats.Services.Json
{
    /// <summary>
    /// Counts and times are carried as strings, so callers format them before assigning. e_data is
    /// written as a plain JSON object because Serialize sets UseSimpleDictionaryFormat; without
    /// that, the dictionary would be written as an array of Key/Value objects.
    /// </summary>
    [DataContract]
    [Serializable]
    internal sealed class JsonEventData
    {
        /// <summary>
        /// The name of your custom event or button press
        /// </summary>
        [DataMember(Name = "e_name")]
        public string e_name { get; set; }

        /// <summary>
        /// The broad category of the event
        /// </summary>
        [DataMember(Name = "e_cat")]
        public string e_cat { get; set; }

        /// <summary>
        /// The specific category of the event
        /// </summary>
        [DataMember(Name = "e_subcat")]
        public string e_subcat { get; set; }

        /// <summary>
        /// the number of times that the event occurred with string format
        /// </summary>
        [DataMember(Name = "e_cnt")]
        public string e_cnt { get; set; }

        /// <summary>
        /// The importance of the event
        /// </summary>
        [DataMember(Name = "e_prty")]
        public string e_prty { get; set; }

        /// <summary>
        /// The date and time of the event
        /// </summary>
        [DataMember(Name = "e_time")]
        public string e_time { get; set; }

        /// <summary>
        /// The date and time that the event finished
        /// </summary>
        [DataMember(Name = "e_endtime")]
        public string e_endtime { get; set; }

        /// <summary>
        /// The data enclosed within the event
        /// </summary>
        [DataMember(Name = "e_data")]
        public Dictionary<string, string> e_data { get; set; }
    }
}
