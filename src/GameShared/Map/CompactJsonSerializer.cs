using System.IO;
using Newtonsoft.Json;

namespace GameShared.Map
{
    /// <summary>
    /// Compact json serializer for all objects.
    /// </summary>
	public class CompactJsonSerializer : ISerializer<object>
	{
        /// <summary>
        /// Serializes the given object using the <see cref="JsonSettings.CompactSettings"/> settings object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
		public Stream Serialize(object obj)
		{
			string str = JsonConvert.SerializeObject(obj, JsonSettings.CompactSettings);
			MemoryStream stream = new MemoryStream();
			// The writer is not disposed because that would also close the returned stream.
			StreamWriter writer = new StreamWriter(stream);
			writer.WriteLine(str);
			writer.Flush();
			// Rewind so the caller reads from the start. The caller owns the returned stream and
			// must dispose it.
			stream.Seek(0, SeekOrigin.Begin);

			return stream;
		}
	}
}
