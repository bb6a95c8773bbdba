/*
 * Converts objects to and from JSON text with DataContractJsonSerializer; the serialized text is
 * returned with a "json=" prefix.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace QualityStats.Services.Json
{
    internal sealed class JsonSerializer
    {
        public static string Serialize(object objectToSerialize)
        {
            string result = null;
            if (objectToSerialize != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The simple dictionary format writes a Dictionary such as e_data as a plain
                    // JSON object of keys to values rather than as an array of Key/Value entries.
                    DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
                    {
                        UseSimpleDictionaryFormat = true
                    };
                    DataContractJsonSerializer ds = new DataContractJsonSerializer(objectToSerialize.GetType(), settings);
                    ds.WriteObject(ms, objectToSerialize);
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms);
                    result = sr.ReadToEnd();
                    sr.Dispose();
                    ms.Dispose();
                }
            }
            // A null object still yields "json=" with nothing after it, because concatenating null
            // adds no text.
            return "json=" + result;
        }

        public static T Deserialize<T>(string rawJson)
        {
            T result = default(T);

            // Null, empty or whitespace input returns default(T) without parsing.
            if (!string.IsNullOrWhiteSpace(rawJson))
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(rawJson)))
                {
                    DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof( T));
                    result = (T)ds.ReadObject(ms);
                }
            }
            return result;
        }
    }
}
