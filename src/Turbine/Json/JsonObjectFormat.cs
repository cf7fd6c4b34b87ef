/*
 * Base classes for formats that map objects to and from a JObject; subclasses implement only the
 * JObject-level Read and Write. Reading parses the whole stream, converts the result to a JObject
 * and passes it to Read with a reader context built from the caller's context. Writing fills an
 * empty JObject through Write with a writer context, then serializes it with the settings from
 * GetJsonWriterSettings. The caller's stream is only ever used through a DetachedStream wrapper.
 * The JObject-only overloads pass a null base context.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Json
{
    public abstract class JsonObjectFormat<T> 
        : ObjectFormat<T>, IJsonObjectFormat<T>
    {
        #region SUBCLASS API
        
        public JsonObjectFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices) { }

        public JsonObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices) { }
        
        public abstract T Read(ISerializationContext context, JObject jObject);
        
        public abstract void Write(ISerializationContext context, JObject jObject, T instance);
        
        #endregion

        #region PUBLIC API
        
        public override T Read(ISerializationContext context, Stream stream)
        {
            // The context is built before parsing, so the subclass Read receives the reader-side
            // context, not the caller's.
            ISerializationContext readerContext = CreateReaderSerializationContext(context);
            
            // Parsing uses a default serializer; GetJsonWriterSettings affects only writing.
            JsonSerializer jsonSerializer = new JsonSerializer();

            using (DetachedStream detachedStream = new DetachedStream(stream))
            using (StreamReader streamReader = new StreamReader(detachedStream))
            using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
            {
                // Only a top-level JSON object gets through. FromObject throws for a root array or
                // scalar, and an empty stream deserializes to null, which FromObject also rejects.
                JObject jObject = JObject.FromObject(jsonSerializer.Deserialize(jsonTextReader));

                return Read(readerContext, jObject);
            }
        }

        /// <summary>
        /// Entry point for callers holding the untyped reader interface; a null result from the
        /// subclass Read trips the state guard instead of being returned.
        /// </summary>
        object IJsonObjectReader.Read(ISerializationContext context, JObject jObject)
        {
            T instance = Read(context, jObject);

            Guard.State.IsTrue(instance != null, "Deserialized instance \"{0}\" was not of type \"{1}\".", instance?.GetType().Name ?? "null", typeof(T));

            return instance;
        }

        /// <summary>
        /// Used for in-memory JObjects; the reader context is created from a null base context.
        /// </summary>
        public T Read(JObject jObject)
        {
            ISerializationContext readerContext = CreateReaderSerializationContext(null);
            return Read(readerContext, jObject);
        }

        public override void Write(ISerializationContext context, Stream stream, T instance)
        {
            // A null instance is rejected before any context or output is created, so nothing
            // reaches the stream.
            Guard.Argument.IsNotNull(instance, nameof(instance));

            ISerializationContext writerContext = CreateWriterSerializationContext(context);
            
            // The subclass Write populates this empty object, and its contents afterwards are
            // exactly what gets serialized.
            JObject jObject = new JObject();

            Write(writerContext, jObject, instance);

            // The settings are requested with the writer context, so an override can vary output
            // per call; the default is indented text.
            JsonSerializer jsonSerializer = JsonSerializer.Create(GetJsonWriterSettings(writerContext));

            using (DetachedStream detachedStream = new DetachedStream(stream))
            {
                // ToStream writes plain JSON here, because outputBson defaults to false.
                jsonSerializer.ToStream(detachedStream, jObject);
            }
        }

        /// <summary>
        /// Override to change how output is formatted; a new settings object is built for each
        /// write.
        /// </summary>
        protected virtual JsonSerializerSettings GetJsonWriterSettings(ISerializationContext context)
        {
            return new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        void IJsonObjectWriter.Write(ISerializationContext context, JObject jObject, object instance)
        {
            // `null is T` is false even for a reference type T, so null fails here too. Example: a
            // format for Foo given a Bar throws with "Invalid object of type "Bar" passed to ...".
            Guard.Argument.IsTrue(instance is T, nameof(instance), string.Format("Invalid object of type \"{0}\" passed to \"{1}\".", instance?.GetType().Name ?? "null", GetType()));

            T typedInstance = (T)instance;
            
            Write(context, jObject, typedInstance);
        }

        public void Write(JObject jObject, T instance)
        {
            ISerializationContext writerContext = CreateWriterSerializationContext(null);

            Write(writerContext, jObject, instance);
        }
        
        #endregion
    }

    /// <summary>
    /// Untyped counterpart with the same read and write pipeline, using object in place of T. It
    /// has no explicit interface bridge, so any type check on written instances is left to the
    /// subclass.
    /// </summary>
    public abstract class JsonObjectFormat
        : ObjectFormat, IJsonObjectFormat
    {
        #region SUBCLASS API

        public JsonObjectFormat(Action<IServiceCollection> configureServices = null)
            : base(configureServices) { }

        public JsonObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices) { }
        
        public abstract object Read(ISerializationContext context, JObject jObject);
        
        public abstract void Write(ISerializationContext context, JObject jObject, object instance);
        
        #endregion

        #region PUBLIC API

        public override object Read(ISerializationContext context, Stream stream)
        {
            ISerializationContext readerContext = CreateReaderSerializationContext(context);
            
            JsonSerializer jsonSerializer = new JsonSerializer();

            using (DetachedStream detachedStream = new DetachedStream(stream))
            using (StreamReader streamReader = new StreamReader(detachedStream))
            using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
            {
                // The same root rule applies as in the generic Read: only a JSON object is
                // accepted.
                JObject jObject = JObject.FromObject(jsonSerializer.Deserialize(jsonTextReader));

                return Read(readerContext, jObject);
            }
        }

        public object Read(JObject jObject)
        {
            ISerializationContext readerContext = CreateReaderSerializationContext(null);
            return Read(readerContext, jObject);
        }

        public override void Write(ISerializationContext context, Stream stream, object instance)
        {
            // Unlike the generic interface path, no type check happens before the subclass Write
            // receives the instance.
            Guard.Argument.IsNotNull(instance, nameof(instance));

            ISerializationContext writerContext = CreateWriterSerializationContext(context);
            
            JObject jObject = new JObject();

            Write(writerContext, jObject, instance);

            JsonSerializer jsonSerializer = JsonSerializer.Create(GetJsonWriterSettings(writerContext));

            using (DetachedStream detachedStream = new DetachedStream(stream))
            {
                jsonSerializer.ToStream(detachedStream, jObject);
            }
        }

        /// <summary>
        /// This is independent of the generic class's GetJsonWriterSettings; its default is also
        /// indented output.
        /// </summary>
        protected virtual JsonSerializerSettings GetJsonWriterSettings(ISerializationContext context)
        {
            return new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        public void Write(JObject jObject, object instance)
        {
            ISerializationContext writerContext = CreateWriterSerializationContext(null);

            Write(writerContext, jObject, instance);
        }
        
        #endregion
    }
}
