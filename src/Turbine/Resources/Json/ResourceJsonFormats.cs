using Newtonsoft.Json.Linq;

using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Json;

namespace Turbine.Resources.Json
{
    /// <summary>
    ///     Contains <see cref="IObjectFormat{T}"/> instances for reading and writing objects in the Turbine 
    ///     Resource format using the JSON text format.
    /// </summary>
    public class ResourceJsonFormats
    {
        /// <summary>
        /// Created lazily by the property below and then reused by every caller.
        /// </summary>
        static IObjectFormat<ResourceDatabaseMetadata> resourceDatabaseMetadata;

        /// <summary>
        ///     Gets an <see cref="IObjectFormat{T}"/> used for reading and writing <see cref="Resources.ResourceDatabaseMetadata"/> objects in the 
        ///     Turbine Resource format using the JSON text format.
        /// </summary>
        public static IObjectFormat<ResourceDatabaseMetadata> ResourceDatabaseMetadata => resourceDatabaseMetadata ?? (resourceDatabaseMetadata = new ResourceDatabaseMetadataJsonFormat());
    }
}
