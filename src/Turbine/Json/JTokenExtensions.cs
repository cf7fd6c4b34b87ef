/*
 * Fills the members of an existing object from a JToken by streaming the token through a
 * JsonSerializer's Populate.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Json {

	public static class JTokenExtensions {

		public static void PopulateObject(this JToken jToken, Object @object) {
			// Creates a new default serializer on each call, so any global Json.NET default
			// settings apply.
			jToken.PopulateObject(
				jsonSerializer: JsonSerializer.CreateDefault(),
				@object: @object);
		}

		public static void PopulateObject(this JToken jToken, JsonSerializer jsonSerializer, Object @object) {
			Guard.Argument.IsNotNull(jToken, nameof(jToken));
			Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
			Guard.Argument.IsNotNull(@object, nameof(@object));

			using (var jsonReader = jToken.CreateReader()) {
				jsonSerializer.Populate(jsonReader, @object);
			}
		}

	}

}
