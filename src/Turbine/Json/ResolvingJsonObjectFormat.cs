using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine.ComponentModel;

namespace Turbine.Json {
	/// <summary>
	/// Writes a "$type" name next to each object and passes reading and writing to the format the
	/// resolver returns for that type.
	/// </summary>
	public class ResolvingJsonObjectFormat : JsonObjectFormat {

		public ResolvingJsonObjectFormat(IJsonObjectFormatResolver jsonObjectFormatResolver) : base() {
			Guard.Argument.IsNotNull(jsonObjectFormatResolver, nameof(jsonObjectFormatResolver));

			this.JsonObjectFormatResolver = jsonObjectFormatResolver;
		}

		/// <summary>
		/// Gets the set of <see cref="IJsonObjectFormat"/> which this <see cref="IJsonObjectFormat"/> can resolve.
		/// </summary>
		public IJsonObjectFormatResolver JsonObjectFormatResolver { get; }

		///<inheritdoc/>
		public override Object Read(Turbine.IO.ISerializationContext context, JObject jObject) {
			// Determine the actual type of the serialized object.
			var instanceType = Type.GetType((String) jObject["$type"]);

			// Get the IJsonObjectFormat which is specialized to read that type.
			var jsonObjectReader = (IJsonObjectReader) this.JsonObjectFormatResolver.GetJsonObjectFormat(instanceType);

			// Use the specialized reader to read the instance.
			return jsonObjectReader.Read(
				context: context,
				jObject: jObject);
		}

		///<inheritdoc/>
		public override void Write(Turbine.IO.ISerializationContext context, JObject jObject, Object instance) {
			// The runtime type drives resolution, so a null instance cannot be written.
			Guard.Argument.IsNotNull(instance, nameof(instance));

			// A SurrogateFor attribute declared directly on the type redirects to its target type;
			// inherited attributes are ignored.
			var targetType = this.ResolveSurrogate(instance.GetType());

			// Get the IJsonObjectFormat which is specialized to write that type.
			var jsonObjectFormat = this.JsonObjectFormatResolver.GetJsonObjectFormat(targetType);

			// Written before the specialized writer runs, so the name is on the object before any
			// of the writer's own properties.
			jObject["$type"] = targetType.GetQualifiedNameAndAssemblyName();

			// Use the specialized writer to write the instance.
			jsonObjectFormat.Write(
				context: context,
				jObject: jObject,
				instance: instance);
		}

		/// <summary>
		/// Returns the type unchanged when no surrogate attribute is present.
		/// </summary>
		Type ResolveSurrogate(Type type) {
			return type.GetCustomAttribute<SurrogateForAttribute>(false)?.TargetType ?? type;
		}
	}

}
