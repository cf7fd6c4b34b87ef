/*
 * Holds the client's startup settings: file names and read/write formats for the build map, build
 * environment and resource databases, cache and temp directory names, resource URIs, and lists of
 * resource packs and paths. Loading starts at FromDefault. It tries a JSON file and then an XML
 * file under streamingAssets through FromFile, and falls back to a Unity Resources asset through
 * FromResource. Both of those hand an open stream to FromStream, which leaves the parsing to the
 * supplied format. Save writes the current object with a caller-supplied format. Each setter
 * assigns through the base SetProperty, and only the Version setter also updates a second field,
 * the development-build flag.
 */
namespace Turbine.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Turbine.ComponentModel;
    using Turbine.IO;
    using Turbine.Resources;
    using Turbine.Logging;
    using UnityEngine;

    /// <summary>
    /// Startup settings, loaded from a bundled file or a resource. Every setter goes through
    /// SetProperty on the sealable base.
    /// </summary>
    public class ClientBootstrapperOptions : SealableObject
    {
        /// <summary>
        /// Shared by all instances and used only on failure paths: Save, FromFile and FromResource
        /// log through it just before they rethrow.
        /// </summary>
        private static readonly Turbine.Logging.ILogger Logger = LogManager.GetLogger<ClientBootstrapperOptions>();
        /// <summary>
        /// Save uses this as its output file name and FromDefaultResource uses it as the Resources
        /// asset name. It has no extension, which is the form Resources.Load looks up.
        /// </summary>
        private static readonly string clientBootstrapperConfigurationFilename = "ClientBootstrapperConfiguration";
        private static readonly string defaultVersionInEditor = "0.0.0.0";
        private static readonly string defaultVersionOnDevice = "1.0";
        /// <summary>
        /// This flag and BootstrapUrl are stored separately, and this class does no check that ties
        /// one to the other.
        /// </summary>
        private bool useBootstrapUrl;
        private Uri bootstrapUrl;
        private string buildMapFilename = "buildmap.json";
        /// <summary>
        /// Format fields have no initializer, so they stay null until a caller or a loaded
        /// configuration assigns them.
        /// </summary>
        private IObjectFormat<BuildMap> buildMapFormat;
        private string buildEnvironmentFilename = "environment.json";
        private IObjectFormat<BuildEnvironment> buildEnvironmentFormat;
        /// <summary>
        /// No public setter exists. Only the Version setter writes this field after construction.
        /// </summary>
        private bool isDevelopmentBuild = true;
        private string environmentOverride = "";
        private string environmentHostOverride = "";
        /// <summary>
        /// Used as the fallback name when no environment name override is given, and it starts as
        /// "qa".
        /// </summary>
        private string defaultEnvironmentName = "qa";
        /// <summary>
        /// The editor placeholder is the starting value, so isDevelopmentBuild also starts true to
        /// match it until Version is assigned through its setter.
        /// </summary>
        private string version = defaultVersionInEditor;
        /// <summary>
        /// Starts as an empty string rather than null, as do the two environment override fields
        /// above.
        /// </summary>
        private string serverUrl = "";
        private bool? useAssetBundleCache;
        /// <summary>
        /// Defaults to true, unlike the other boolean settings, which start false.
        /// </summary>
        private bool forceAssetBundleCacheFlush = true;
        /// <summary>
        /// These are plain relative names, "Resources" and "Temp", not full paths.
        /// </summary>
        private string cacheDirectory = "Resources";
        private string tempDirectory = "Temp";
        private Uri resourceUri;
        private Uri staticResourceUri;
        /// <summary>
        /// Its default starts with the same text as the database file name below,
        /// "AssetBundles.dat".
        /// </summary>
        private string resourceDatabaseMetadataFilename = "AssetBundles.dat.metadata.json";
        private IObjectFormat<ResourceDatabaseMetadata> resourceDatabaseMetadataFormat;
        /// <summary>
        /// By default the remote and local database names are both "AssetBundles.dat", and they can
        /// be changed independently.
        /// </summary>
        private string remoteResourceDatabaseFilename = "AssetBundles.dat";
        private IObjectFormat<IResourceDatabase> remoteResourceDatabaseFormat;
        private string resourceDatabaseFilename = "AssetBundles.dat";
        /// <summary>
        /// Holds a function that maps a string to a database format. It stays null unless assigned,
        /// and nothing in this class calls it.
        /// </summary>
        private Func<string, IObjectFormat<IResourceDatabase>> resourceDatabaseFormatResolver;
        private IObjectFormat<IResourceDatabase> staticResourceDatabaseFormat;
        private string staticResourceDatabaseFilename = "StaticData.dat";
        /// <summary>
        /// The list fields start null, not empty, so readers must handle null.
        /// </summary>
        private IList<string> embeddedResourcePacks;
        private bool forceResourcePackExtraction;
        private IList<string> resourcePaths;
        private IList<string> staticResourcePaths;

        public bool UseBootstrapUrl
        {
            get
            {
                return useBootstrapUrl;
            }

            set
            {
                SetProperty(ref useBootstrapUrl, value);
            }
        }

        public Uri BootstrapUrl
        {
            get
            {
                return bootstrapUrl;
            }

            set
            {
                SetProperty(ref bootstrapUrl, value);
            }
        }

        public string BuildMapFilename
        {
            get
            {
                return buildMapFilename;
            }

            set
            {
                SetProperty(ref buildMapFilename, value);
            }
        }

        public IObjectFormat<BuildMap> BuildMapFormat
        {
            get
            {
                return buildMapFormat;
            }

            set
            {
                SetProperty(ref buildMapFormat, value);
            }
        }

        public string BuildEnvironmentFilename
        {
            get
            {
                return buildEnvironmentFilename;
            }

            set
            {
                SetProperty(ref buildEnvironmentFilename, value);
            }
        }

        public IObjectFormat<BuildEnvironment> BuildEnvironmentFormat
        {
            get
            {
                return buildEnvironmentFormat;
            }

            set
            {
                SetProperty(ref buildEnvironmentFormat, value);
            }
        }

        public string EnvironmentNameOverride
        {
            get
            {
                return environmentOverride;
            }

            set
            {
                SetProperty(ref environmentOverride, value);
            }
        }

        public string EnvironmentHostOverride
        {
            get
            {
                return environmentHostOverride;
            }

            set
            {
                SetProperty(ref environmentHostOverride, value);
            }
        }

        public string DefaultEnvironmentName
        {
            get
            {
                return defaultEnvironmentName;
            }

            set
            {
                SetProperty(ref defaultEnvironmentName, value);
            }
        }

        /// <summary>
        /// This is the only property whose setter changes another field as well as its own.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }

            set
            {
                // A null version is rejected here, so the Equals calls below cannot fail on null.
                Guard.Argument.IsNotNull(value, "value");

                // Development status is recomputed only when the value actually changes.
                if (SetProperty(ref version, value))
                {
                    // Only the two placeholder versions, in any letter case, count as development
                    // builds. A real release version clears the flag.
                    isDevelopmentBuild = value.Equals(defaultVersionInEditor, StringComparison.OrdinalIgnoreCase)
                        || value.Equals(defaultVersionOnDevice, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Read-only. It reports true at construction and afterwards reflects the last distinct
        /// value passed to the Version setter.
        /// </summary>
        public bool IsDevelopmentBuild
        {
            get
            {
                return isDevelopmentBuild;
            }
        }

        public string ServerUrl
        {
            get
            {
                return serverUrl;
            }

            set
            {
                SetProperty(ref serverUrl, value);
            }
        }

        /// <summary>
        /// Null means no choice has been made, which is different from an explicit false.
        /// </summary>
        public bool? UseCache
        {
            get
            {
                return useAssetBundleCache;
            }

            set
            {
                SetProperty(ref useAssetBundleCache, value);
            }
        }

        public bool ForceAssetBundleCacheFlush
        {
            get
            {
                return forceAssetBundleCacheFlush;
            }

            set
            {
                SetProperty(ref forceAssetBundleCacheFlush, value);
            }
        }

        public string CacheDirectory
        {
            get
            {
                return cacheDirectory;
            }

            set
            {
                SetProperty(ref cacheDirectory, value);
            }
        }

        public string TempDirectory
        {
            get
            {
                return tempDirectory;
            }

            set
            {
                SetProperty(ref tempDirectory, value);
            }
        }

        public Uri ResourceUri
        {
            get
            {
                return resourceUri;
            }

            set
            {
                SetProperty(ref resourceUri, value);
            }
        }

        public Uri StaticResourceUri
        {
            get
            {
                return staticResourceUri;
            }

            set
            {
                SetProperty(ref staticResourceUri, value);
            }
        }

        public string ResourceDatabaseMetadataFilename
        {
            get
            {
                return resourceDatabaseMetadataFilename;
            }

            set
            {
                SetProperty(ref resourceDatabaseMetadataFilename, value);
            }
        }

        public IObjectFormat<ResourceDatabaseMetadata> ResourceDatabaseMetadataFormat
        {
            get
            {
                return resourceDatabaseMetadataFormat;
            }

            set
            {
                SetProperty(ref resourceDatabaseMetadataFormat, value);
            }
        }

        public string RemoteResourceDatabaseFilename
        {
            get
            {
                return remoteResourceDatabaseFilename;
            }

            set
            {
                SetProperty(ref remoteResourceDatabaseFilename, value);
            }
        }

        public IObjectFormat<IResourceDatabase> RemoteResourceDatabaseFormat
        {
            get
            {
                return remoteResourceDatabaseFormat;
            }

            set
            {
                SetProperty(ref remoteResourceDatabaseFormat, value);
            }
        }

        public string ResourceDatabaseFilename
        {
            get
            {
                return resourceDatabaseFilename;
            }

            set
            {
                SetProperty(ref resourceDatabaseFilename, value);
            }
        }

        public Func<string, IObjectFormat<IResourceDatabase>> ResourceDatabaseFormatResolver
        {
            get
            {
                return resourceDatabaseFormatResolver;
            }

            set
            {
                SetProperty(ref resourceDatabaseFormatResolver, value);
            }
        }

        public IObjectFormat<IResourceDatabase> StaticResourceDatabaseFormat
        {
            get
            {
                return staticResourceDatabaseFormat;
            }

            set
            {
                SetProperty(ref staticResourceDatabaseFormat, value);
            }
        }

        public string StaticResourceDatabaseFilename
        {
            get
            {
                return staticResourceDatabaseFilename;
            }

            set
            {
                SetProperty(ref staticResourceDatabaseFilename, value);
            }
        }

        public IList<string> EmbeddedResourcePacks
        {
            get
            {
                return embeddedResourcePacks;
            }

            set
            {
                SetProperty(ref embeddedResourcePacks, value);
            }
        }

        public bool ForceResourcePackExtraction
        {
            get
            {
                return forceResourcePackExtraction;
            }

            set
            {
                SetProperty(ref forceResourcePackExtraction, value);
            }
        }

        public IList<string> ResourcePaths
        {
            get
            {
                return resourcePaths;
            }

            set
            {
                SetProperty(ref resourcePaths, value);
            }
        }

        public IList<string> StaticResourcePaths
        {
            get
            {
                return staticResourcePaths;
            }

            set
            {
                SetProperty(ref staticResourcePaths, value);
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file of that name before writing, so the previous
        /// contents are lost even if Write then fails.
        /// </summary>
        public void Save(IObjectFormat<ClientBootstrapperOptions> format)
        {
            try
            {
                // The file name has no directory or extension, so it is written relative to the
                // process working directory, not to streamingAssets.
                using (var stream = new FileStream(clientBootstrapperConfigurationFilename, FileMode.Create))
                {
                    // The using block closes the stream before the catch runs, so a failed write
                    // still releases the file handle.
                    format.Write(null, stream, this);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The bare throw below keeps the original
                // exception and its stack for the caller.
                Logger.Error("Failed to serialize {0} due to exception: {1} ", clientBootstrapperConfigurationFilename, ex.Message);
                // The error is logged and then rethrown, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// A file in streamingAssets takes priority. The built-in resource is used only when
        /// neither file is present.
        /// </summary>
        public static ClientBootstrapperOptions FromDefault(IObjectFormat<ClientBootstrapperOptions> format)
        {
            // Missing files fall through to the resource, but a file that exists and fails to
            // parse throws from FromFile. In that case the resource is never tried.
            return FromDefaultFile(format) ?? FromDefaultResource(format);
        }

        public static ClientBootstrapperOptions FromDefaultFile(IObjectFormat<ClientBootstrapperOptions> format)
        {
            // For example, with streamingAssets at ".../StreamingAssets", this tries
            // ".../StreamingAssets/ClientBootstrapperConfiguration.json" first and then the ".xml"
            // path.
            var defaultBase = Path.Combine(Application.streamingAssetsPath, "ClientBootstrapperConfiguration");
            // JSON is tried before XML. The same format object reads either file, so it must be
            // able to parse whichever one exists.
            return FromFile(string.Format("{0}.json", defaultBase), format) ?? FromFile(string.Format("{0}.xml", defaultBase), format);
        }

        public static ClientBootstrapperOptions FromDefaultResource(IObjectFormat<ClientBootstrapperOptions> format)
        {
            // The name is passed without an extension, the form Resources.Load expects.
            return FromResource(clientBootstrapperConfigurationFilename, format);
        }

        /// <summary>
        /// Returns null only when the file is missing. A file that exists but cannot be read or
        /// parsed throws after logging.
        /// </summary>
        public static ClientBootstrapperOptions FromFile(string path, IObjectFormat<ClientBootstrapperOptions> format)
        {
            // The format is checked before the file test, so a null format throws even when the
            // path does not exist.
            Guard.Argument.IsNotNull(format, "format");

            // File.Exists also returns false for a null or empty path, so those inputs give null
            // here rather than an exception.
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                // FileShare.Read lets other readers open the same file while it is being parsed.
                using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return FromStream(stream, format);
                }
            }
            catch (Exception ex)
            {
                // The full path is logged, which tells whether the JSON or the XML candidate
                // failed.
                Logger.Error("Failed to deserialize {0} due to exception: {1} ", path, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// This method has no null check of its own on format. A null format fails inside
        /// FromStream within the try, so it is logged and then rethrown like a parse error.
        /// </summary>
        public static ClientBootstrapperOptions FromResource(string resourceName, IObjectFormat<ClientBootstrapperOptions> format)
        {
            try
            {
                // Resources.Load expects a name with no extension. A null result means there is no
                // such asset, and that is reported as null, not as an error.
                var resource = Resources.Load<TextAsset>(resourceName);
                if (resource == null)
                { 
                    return null; 
                }

                // The asset's raw bytes are wrapped in a memory stream, so FromStream reads a
                // resource the same way it reads a file.
                using (var stream = new MemoryStream(resource.bytes))
                {
                    return FromStream(stream, format);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to deserialize {0} due to exception: {1} ", resourceName, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// FromStream never disposes the stream itself. Both callers own the stream and close it
        /// with using blocks.
        /// </summary>
        public static ClientBootstrapperOptions FromStream(Stream stream, IObjectFormat<ClientBootstrapperOptions> format)
        {
            // This repeats FromFile's check because FromResource and outside callers reach this
            // method without one.
            Guard.Argument.IsNotNull(format, "format");

            // Whatever the format returns, null included, is passed back to the caller as it is.
            return format.Read(null, stream);
        }
    }
}
