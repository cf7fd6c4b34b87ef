using System.Text;
using Newtonsoft.Json;
using System.IO;

namespace GameShared.Map
{
    /// <summary>
    /// Compact json deserializer for the given type
    /// </summary>
    /// <typeparam name="T"></typeparam>
	public class CompactJsonDeserializer<T> : DeferredDeserializer<T>
	{
        /// <summary>
        /// Deserializes the stream using the <see cref="JsonSettings.CompactSettings"/> settings object.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
		public override T Deserialize(Stream input)
		{
			// Disposing the reader also closes the input stream, so the caller cannot reuse it
			// afterwards.
			using(StreamReader reader = new StreamReader(input, Encoding.UTF8))
			{
				string contents = reader.ReadToEnd();
				// Must use the same settings as CompactJsonSerializer so that "$type" hints and
				// custom converters match on both sides.
				return JsonConvert.DeserializeObject<T>(contents, JsonSettings.CompactSettings);
			}
		}
	}
}
