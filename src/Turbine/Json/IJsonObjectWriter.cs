/*
 * Declares writers that fill a given JObject from an instance; the generic one extends only
 * IObjectWriter<T>, not IJsonObjectWriter.
 */
using System;

using Newtonsoft.Json.Linq;

using Turbine.IO;

namespace Turbine.Json {
	public interface IJsonObjectWriter : IObjectWriter {

		void Write(ISerializationContext context, JObject jObject, Object instance);

	}

	public interface IJsonObjectWriter<T> : IObjectWriter<T> {

		void Write(ISerializationContext context, JObject jObject, T instance);
	}

}
