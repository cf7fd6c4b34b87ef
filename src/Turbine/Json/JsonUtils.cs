/*
 * Loads JSON or BSON files with Json.NET, either deserializing them into a new object of a given
 * type or populating an existing one. Every overload ends in one of the two methods that take a
 * serializer, and the others pass a shared default serializer. Those methods take the format from
 * isBson, or from the file extension when it is null. They then open the file and wrap it in a
 * BsonReader, or in a StreamReader plus JsonTextReader, and dispose of all readers and the stream
 * before returning.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Turbine.Json {

	public static class JsonUtils {

		/// <summary>
		/// Created once and shared by every overload that takes no serializer.
		/// </summary>
		static readonly JsonSerializer DefaultSerializer = JsonSerializer.CreateDefault();

		public static T FromFile<T>(String path, Boolean? isBson = default) {
			return (T) FromFile(
				path: path,
				type: typeof(T),
				isBson: isBson
			);
		}

		public static T FromFile<T>(JsonSerializer serializer, String path, Boolean? isBson = default) {
			return (T) FromFile(
				serializer: serializer,
				path: path,
				type: typeof(T),
				isBson: isBson
			);
		}

		public static Object FromFile(String path, Type type, Boolean? isBson = default) {
			return FromFile(
				serializer: DefaultSerializer,
				path: path,
				type: type,
				isBson: isBson
			);
		}

		public static Object FromFile(JsonSerializer serializer, String path, Type type, Boolean? isBson = default) {
			Guard.Argument.IsNotNull(serializer, nameof(serializer));
			Guard.Argument.IsNotNull(type, nameof(type));
			Guard.Argument.IsNotNullOrEmpty(path, nameof(path));

			// The extension test is a case-sensitive exact match: "a.bson" is read as BSON, while
			// "a.BSON" or a path with no extension is read as text JSON.
			if (!isBson.HasValue)
				isBson = Path.GetExtension(path).Equals(".bson");

			using (var inputStream = File.OpenRead(path)) {
				if (isBson.Value) {
					using (var bsonReader = new BsonReader(inputStream)) {
						return serializer.Deserialize(bsonReader, type);
					}
				}
				else {
					using (var streamReader = new StreamReader(inputStream)) {
						using (var jsonReader = new JsonTextReader(streamReader)) {
							return serializer.Deserialize(jsonReader, type);
						}
					}
				}
			}
		}

		public static void Populate(Object target, String path, Boolean? isBson = default) {
			Populate(
				serializer: DefaultSerializer,
				target: target,
				path: path,
				isBson: isBson
			);
		}

		public static void Populate(JsonSerializer serializer, Object target, String path, Boolean? isBson = default) {
			Guard.Argument.IsNotNull(serializer, nameof(serializer));
			Guard.Argument.IsNotNull(target, nameof(target));
			Guard.Argument.IsNotNullOrEmpty(path, nameof(path));

			if (!isBson.HasValue)
				isBson = Path.GetExtension(path).Equals(".bson");

			using (var inputStream = File.OpenRead(path)) {
				if (isBson.Value) {
					using (var bsonReader = new BsonReader(inputStream)) {
						serializer.Populate(bsonReader, target);
					}
				}
				else {
					using (var streamReader = new StreamReader(inputStream)) {
						using (var jsonReader = new JsonTextReader(streamReader)) {
							serializer.Populate(jsonReader, target);
						}
					}
				}
			}
		}

	}

}
