using Turbine.IO;

namespace Turbine.Json {
	/// <summary>
	/// A format that reads and writes objects as JSON; the resolving format casts it to a reader or
	/// a writer.
	/// </summary>
	public interface IJsonObjectFormat : IObjectFormat, IJsonObjectReader, IJsonObjectWriter {
	}

	/// <summary>
	/// Typed form; it carries the untyped reader and writer as well, which the typed base
	/// implements explicitly.
	/// </summary>
	public interface IJsonObjectFormat<T> : IObjectFormat<T>, IJsonObjectFormat, IJsonObjectReader<T>, IJsonObjectWriter<T> {
	}
}
