/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, going through an
 * in-memory stream in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Common.Utils
{
    public abstract class JsonUtil
    {
        #region Public methods

        public static string Serialize(object objectToSerialize)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The serializer is built for the runtime type rather than the declared one, so a
                // derived object is written with its own members; a null argument throws here.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(objectToSerialize.GetType());
                serializer.WriteObject(stream, objectToSerialize);

                // The stream is rewound so the reader starts at the first written byte;
                // StreamReader detects the UTF-8 that the serializer writes.
                stream.Position = 0;

                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }


        public static T Deserialize<T>(string jsonString)
        {
            // The text is encoded as UTF-16 (Encoding.Unicode), which the JSON reader detects from
            // the bytes themselves.
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

                return (T)serializer.ReadObject(stream);
            }
        }

        #endregion
    }
}
