/*
 * Turns JSON text, or a whole byte array decoded with the caller's encoding, into a typed object
 * through Newtonsoft's JsonConvert.
 */
using System.Text;
using Newtonsoft.Json;

namespace zallaLia.Mobile.Core.Converters
{
    public class JsonDeserializer : IJsonDeserializer
    {
        public T Deserialize<T>(string input) => JsonConvert.DeserializeObject<T>(input);

        public T Deserialize<T>(byte[] bytes, Encoding encoding)
            => JsonConvert.DeserializeObject<T>(encoding.GetString(bytes, 0, bytes.Length));
    }
}
