using System;

using Newtonsoft.Json.Linq;

using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Json;
using Turbine.Logging;

namespace Turbine.Resources.Json
{
    /// <summary>
    ///     Defines the format for reading and writing <see cref="IResourceDatabase"/> objects using JSON.
    /// </summary>
    public class ResourceDatabaseJsonFormat : JsonObjectFormat<IResourceDatabase>
    {
        /// <summary>
        ///     Initializes a new <see cref="ResourceDatabaseJsonFormat"/> class using the default services.
        /// </summary>
        /// <param name="configureServices">
        ///     A <see cref="Action{IServiceCollection}"/> used to configure one or more services used when 
        ///     reading and writing <see cref="IResourceDatabase"/> objects in the JSON format.
        /// </param>
        public ResourceDatabaseJsonFormat(Action<IServiceCollection> configureServices = default)
            : this(configureServices, configureServices)
        {
        }

        /// <summary>
        ///     Initializes a new <see cref="ResourceDatabaseJsonFormat"/> class.
        /// </summary>
        /// <param name="configureReaderServices">
        ///     A <see cref="Action{IServiceCollection}"/> used to configure one or more services used when 
        ///     reading <see cref="IResourceDatabase"/> objects in the JSON format.
        /// </param>
        /// <param name="configureWriterServices">
        ///     A <see cref="Action{IServiceCollection}"/> used to configure one or more services used when 
        ///     writing <see cref="IResourceDatabase"/> objects in the JSON format.
        /// </param>
        public ResourceDatabaseJsonFormat(
            Action<IServiceCollection> configureReaderServices,
            Action<IServiceCollection> configureWriterServices)
            : base(configureReaderServices, configureWriterServices)
        {
        }

        /// <summary>
        /// Creates an empty database with no log manager, for subclasses that need a starting
        /// manifest; override to supply a different instance.
        /// </summary>
        protected virtual IResourceDatabase CreateResourceDatabaseManifest()
        {
            // The cast picks the constructor overload that takes an ILogManager, since a bare null
            // would be ambiguous between overloads.
            return new ResourceDatabase(null);
        }

        /// <summary>
        ///     Reading <see cref="IResourceDatabase"/> objects from JSON is not supported.
        /// </summary>
        /// <param name="context">
        ///     An <see cref="ISerializationContext"/> that defines the context in which the object in being read.
        /// </param>
        /// <param name="jObject">
        ///     The <see cref="JObject"/> from which the object is read.
        /// </param>
        /// <returns>
        ///     Does not return.
        /// </returns>
        public override IResourceDatabase Read(ISerializationContext context, JObject jObject)
        {
            // Reading is never supported, so any attempt to load a database through this format
            // fails here regardless of the input.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Writes an object to a JSON object.
        /// </summary>
        /// <param name="context">
        ///     An <see cref="ISerializationContext"/> that defines the context in which the object in being written.
        /// </param>
        /// <param name="jObject">
        ///     The <see cref="JObject"/> to which the object is written.
        /// </param>
        /// <param name="instance">
        ///     The <see cref="IResourceDatabase"/> that is written to the JSON object.
        /// </param>
        public override void Write(ISerializationContext context, JObject jObject, IResourceDatabase instance)
        {
            // Both arguments are checked before the context is used; the context itself is not
            // checked and a null one fails on the service lookup.
            Guard.Argument.IsNotNull(jObject, nameof(jObject));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            // Writing is delegated to the general object format registered in the context, so the
            // output shape depends on that service and on the writer services configured in the
            // constructor. The call throws when no such service is registered.
            var jsonObjectFormat = context.GetRequiredService<IJsonObjectFormat>();
            jsonObjectFormat.Write(context, jObject, instance);
        }
    }
}
