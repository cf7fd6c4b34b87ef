using System;

using Newtonsoft.Json.Linq;

using Turbine.IO;
using Turbine.Json;
using Turbine.Logging;

namespace Turbine.Resources.Json
{
    /// <summary>
    ///     Defines the format for reading and writing <see cref="ResourceDatabaseMetadata"/> objects using JSON.
    /// </summary>
    public class ResourceDatabaseMetadataJsonFormat : JsonObjectFormat<ResourceDatabaseMetadata>
    {
        /// <summary>
        /// Property name shared by Read and Write; changing it makes previously written metadata
        /// unreadable.
        /// </summary>
        private const string CreatedOnProperty = "createdOn";

        /// <summary>
        ///     Initializes a new <see cref="ResourceDatabaseMetadataJsonFormat"/> class using the default services.
        /// </summary>
        public ResourceDatabaseMetadataJsonFormat()
            : base(null)
        {
        }

        /// <summary>
        ///     Reads an object from a JSON object.
        /// </summary>
        /// <param name="context">
        ///     An <see cref="ISerializationContext"/> that defines the context in which the object in being read.
        /// </param>
        /// <param name="jObject">
        ///     The <see cref="JObject"/> from which the object is read.
        /// </param>
        /// <returns>
        ///     The <see cref="ResourceDatabaseMetadata"/> that was read from the JSON object.
        /// </returns>
        public override ResourceDatabaseMetadata Read(ISerializationContext context, JObject jObject)
        {
            // The stored text carries no offset, so the parsed value is marked as UTC without
            // shifting its clock value. For example "2020-01-02T03:04:05" reads back as 03:04:05
            // UTC.
            return new ResourceDatabaseMetadata(
                DateTime.SpecifyKind(jObject.GetValueAsDateTime(CreatedOnProperty), DateTimeKind.Utc));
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
        ///     The <see cref="ResourceDatabaseMetadata"/> that is written to the JSON object.
        /// </param>
        public override void Write(ISerializationContext context, JObject jObject, ResourceDatabaseMetadata instance)
        {
            // Converts to UTC first, so a Local value is shifted before writing, while an
            // Unspecified value is treated as local time. The sortable "s" pattern drops
            // fractional seconds and the zone, so the value read back is truncated to whole
            // seconds.
            jObject[CreatedOnProperty] = instance.CreatedOn.ToUniversalTime().ToString("s");
        }
    }
}
