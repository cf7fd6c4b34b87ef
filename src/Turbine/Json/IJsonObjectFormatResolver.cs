/*
 * Maps a source type to the IJsonObjectFormat that handles it.
 */
using System;

namespace Turbine.Json {
	public interface IJsonObjectFormatResolver {

		IJsonObjectFormat GetJsonObjectFormat(Type sourceType);

	}
}
