/*
 * Declares readers that build an object, untyped or typed, from a JObject within a serialization
 * context.
 */
using Newtonsoft.Json.Linq;
using Turbine.IO;

namespace Turbine.Json {
	public interface IJsonObjectReader : IObjectReader {
		object Read(ISerializationContext context, JObject jObject);
	}
	public interface IJsonObjectReader<T> : IJsonObjectReader, IObjectReader<T> {
		new T Read(ISerializationContext context, JObject jObject);
	}
}
