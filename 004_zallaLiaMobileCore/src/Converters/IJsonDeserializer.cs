/*
 * Deserializes JSON into a type, from a string or from encoded bytes.
 */
using System.Text;

namespace zallaLia.Mobile.Core.Converters
{
	public interface IJsonDeserializer
	{
		T Deserialize<T>(string input);

		T Deserialize<T>(byte[] bytes, Encoding encoding);
	}
}
