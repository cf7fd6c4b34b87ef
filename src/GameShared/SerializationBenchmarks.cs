using System;
using System.Diagnostics;

#if BENCHMARK
using Newtonsoft.Json;
using System.IO;
using Avro.UnitTest;
using Turbine;

namespace GameShared
{
	public class SerializationBenchmarks
	{
		static public string SerializationSpeed()
		{
			Func<IServiceProvider> oldLocator = ServiceProvider.Locator;
			try {
				var services = new Turbine.DependencyInjection.BasicServiceCollection();
				services.AddAvroSchemaService();

				var serviceProvider = new Turbine.DependencyInjection.BasicServiceProvider (services);

				ServiceProvider.Locator = () => serviceProvider;

				TestSerializationObject toSerialize = new TestSerializationObject ();
				toSerialize.Init ();
				Stopwatch stopwatch = new Stopwatch ();
				long avroBinSerializeTime = 0;
				long avroBinDeserializeTime = 0;
				long avroNormalJsonSerializeTime = 0;
				long avroNormalJsonDeserializeTime = 0;
				long avroTaggedJsonSerializeTime = 0;
				long avroTaggedJsonDeserializeTime = 0;
				long avroPrettyJsonSerializeTime = 0;
				long avroPrettyJsonDeserializeTime = 0;
				long newtonsoftSerializeTime = 0;
				long newtonsoftDeserializeTime = 0;
				long newtonsoftRttiSerializeTime = 0;
				long newtonsoftRttiDeserializeTime = 0;

				MemoryStream stream = new MemoryStream ();


				// Jit warmup
				toSerialize.SerializeToBinary (stream);
				stream.Position = 0;
				toSerialize.DeserializeFromBinary (stream, null);

				stream.Position = 0;
				toSerialize.SerializeToNormalJson (stream);
				stream.Position = 0;
				toSerialize.DeserializeFromNormalJson (stream, null);

				stream.Position = 0;
				toSerialize.SerializeToTaggedJson (stream);
				stream.Position = 0;
				toSerialize.DeserializeFromTaggedJson (stream, null);

				stream.Position = 0;
				toSerialize.SerializeToPrettyJson (stream);
				stream.Position = 0;
				toSerialize.DeserializeFromPrettyJson (stream, null);

				stream.Position = 0;

				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.SerializeToBinary (stream);
					stopwatch.Stop ();
					avroBinSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.DeserializeFromBinary (stream, null);
					stopwatch.Stop ();
					avroBinDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.SerializeToNormalJson (stream);
					stopwatch.Stop ();
					avroNormalJsonSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}
				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.DeserializeFromNormalJson (stream, null);
					stopwatch.Stop ();
					avroNormalJsonDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.SerializeToTaggedJson (stream);
					stopwatch.Stop ();
					avroTaggedJsonSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}
				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.DeserializeFromTaggedJson (stream, null);
					stopwatch.Stop ();
					avroTaggedJsonDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.SerializeToPrettyJson (stream);
					stopwatch.Stop ();
					avroPrettyJsonSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}
				for (int i = 0; i < 100; ++i) {
					stream.Position = 0;
					stopwatch.Start ();
					toSerialize.DeserializeFromPrettyJson (stream, null);
					stopwatch.Stop ();
					avroPrettyJsonDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}
				JsonSerializer newtonSoft = JsonSerializer.Create ();
				stream = new MemoryStream ();
				using(StreamWriter stringWriter = new StreamWriter(stream))
				using (JsonTextWriter writer = new JsonTextWriter (stringWriter)) {
					newtonSoft.Serialize (writer, toSerialize);
				}

				byte[] ms = stream.ToArray ();
				for (int i = 0; i < 100; ++i) {
					stream = new MemoryStream (ms.Length);
					using (JsonTextWriter writer = new JsonTextWriter (new StreamWriter (stream))) 
					{
						stopwatch.Start ();
						newtonSoft.Serialize (writer, toSerialize);
						stopwatch.Stop ();
					}

					newtonsoftSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					using (JsonTextReader reader = new JsonTextReader (new StreamReader (new MemoryStream(ms)))) {
						stopwatch.Start ();
						newtonSoft.Deserialize<TestSerializationObject> (reader);
						stopwatch.Stop ();
					}

					newtonsoftDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}



				JsonSerializerSettings settings = new JsonSerializerSettings () { TypeNameHandling = TypeNameHandling.Auto };

				JsonSerializer newtonRtti = JsonSerializer.Create (settings);
				stream = new MemoryStream ();
				using (StreamWriter stringWriter = new StreamWriter(stream))
				using (JsonTextWriter writer = new JsonTextWriter (stringWriter)) {
					newtonRtti.Serialize (writer, toSerialize);
				}
					
				byte[] rtti = stream.ToArray ();
				for (int i = 0; i < 100; ++i) {
					stream = new MemoryStream (rtti.Length);
					using (JsonTextWriter writer = new JsonTextWriter (new StreamWriter (stream))) 
					{
						stopwatch.Start ();
						newtonRtti.Serialize (writer, toSerialize);
						stopwatch.Stop ();
					}

					newtonsoftRttiSerializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}

				for (int i = 0; i < 100; ++i) {
					using (JsonTextReader reader = new JsonTextReader (new StreamReader (new MemoryStream(rtti)))) {
						stopwatch.Start ();
						newtonRtti.Deserialize<TestSerializationObject> (reader);
						stopwatch.Stop ();
					}

					newtonsoftRttiDeserializeTime += stopwatch.ElapsedTicks;
					stopwatch.Reset ();
				}


				System.Text.StringBuilder builder = new System.Text.StringBuilder ();

				string rowFormat = "{0,-17} | {1,13} | {2,15}\n";
				builder.AppendFormat(rowFormat, "Type", "SerializeTime", "DeserializeTime");

				builder.AppendFormat ("==================|===============|================\n");
				builder.AppendFormat (rowFormat, "Avro Binary", avroBinSerializeTime, avroBinDeserializeTime);
				builder.AppendFormat (rowFormat,"Avro Json", avroNormalJsonSerializeTime, avroNormalJsonDeserializeTime);
				builder.AppendFormat (rowFormat,"Avro Tagged Json", avroTaggedJsonSerializeTime, avroTaggedJsonDeserializeTime);
				builder.AppendFormat (rowFormat,"Avro Pretty Json", avroPrettyJsonSerializeTime, avroPrettyJsonDeserializeTime);
				builder.AppendFormat (rowFormat,"Newtonsoft", newtonsoftSerializeTime, newtonsoftDeserializeTime);
				builder.AppendFormat (rowFormat,"Newtonsoft RTTI", newtonsoftRttiSerializeTime, newtonsoftRttiDeserializeTime);


				return builder.ToString ();
			} finally {
				ServiceProvider.Locator = oldLocator;
			}
		}
	}
}
#endif
