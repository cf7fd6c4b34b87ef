/*
 * Resolves a resource to its database entry and hands that entry to the resource provider, either
 * to ask whether it is resident or to fetch its resource info. Each public overload finds the
 * metadata in its own way (by ID alone, by ID and database type, or given directly). All of them
 * then funnel into a protected virtual overload, which turns missing metadata into false or null
 * and otherwise defers to the provider. Both lookups by ID alone refuse IDs that match more than
 * one entry.
 */
using System;
using System.Linq;
using Turbine.Logging;

namespace Turbine.Resources
{
    /// <summary>
    /// Default <see cref="IResourceManager"/> implementation.
    /// </summary>
    public class ResourceManager : IResourceManager
    {
        /// <summary>
        /// Shared by every overload for trace and error output and set once in the constructor.
        /// </summary>
        protected ILogger Logger;

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="resourceDatabase">A resource database.</param>
        /// <param name="resourceProvider">A resource provider.</param>
        /// <param name="logManager">An optional log manager.</param>
        public ResourceManager(IResourceDatabase resourceDatabase, IResourceProvider resourceProvider, ILogManager logManager = null)
        {
            Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
            Guard.Argument.IsNotNull(resourceProvider, "resourceProvider");

            this.ResourceDatabase = resourceDatabase;
            this.ResourceProvider = resourceProvider;
            // Takes a logger from the supplied log manager, falling back to the static LogManager
            // when logManager is null or yields no logger.
            this.Logger = (logManager?.GetLogger(GetType())) ?? LogManager.GetLogger(GetType());
        }

        /// <inheritdoc />
        public IResourceDatabase ResourceDatabase { get; }

        /// <inheritdoc />
        public IResourceProvider ResourceProvider { get; }

        /// <inheritdoc />
        public bool IsResident(ResourceId resourceId)
        {
            Logger.Trace("Check if resource \"{0}\" is resident.", resourceId);
            var entries = ResourceDatabase.GetEntries(resourceId);
            // An ID may map to several database entries. With two or more the choice is ambiguous,
            // so the call logs and throws a ResourceException instead of picking one. With zero
            // entries, SingleOrDefault below yields null and the result is false.
            if (entries.Count() > 1)
            {
                var message = string.Format("Multiple resources found for \"{0}\".", resourceId);
                Logger.Error(message);
                throw new ResourceException(resourceId, message);
            }
            var entry = entries.SingleOrDefault();
            return IsResident(resourceId, entry);
        }

        /// <inheritdoc />
        public bool IsResident(ResourceId resourceId, Type resourceDatabaseType)
        {
            Logger.Trace("Checking if resource \"{0}\", database type \"{1}\" is resident.", resourceId, resourceDatabaseType.FullName);
            // Looks up only the entry stored for the given database type, so no ambiguity check is
            // needed; a null entry again ends in false.
            var entry = ResourceDatabase.GetEntry(resourceDatabaseType, resourceId);
            return IsResident(resourceId, entry);
        }

        /// <inheritdoc />
        public bool IsResident(IResourceMetadata resourceMetadata)
        {
            Guard.Argument.IsNotNull(resourceMetadata, "resourceMetadata");
            return IsResident(resourceMetadata.ResourceId, resourceMetadata);
        }

        /// <summary>
        /// Common tail of the IsResident overloads and an override point for subclasses: null
        /// metadata short-circuits to false without calling the provider, otherwise the provider's
        /// answer is returned unchanged.
        /// </summary>
        protected virtual bool IsResident(ResourceId resourceId, IResourceMetadata resourceMetadata)
        {
            if (resourceMetadata == null)
            {
                Logger.Trace("Resource metadata was not found for \"{0}\".", resourceId);
                return false;
            }

            var result = ResourceProvider.IsResident(resourceMetadata);
            Logger.Trace("Is resident check for resource \"{0}\" returned \"{1}\".", resourceId, result);

            return result;
        }

        /// <inheritdoc />
        public IResourceInfo GetResource(ResourceId resourceId)
        {
            Logger.Trace("Getting resource \"{0}\".", resourceId);
            var entries = ResourceDatabase.GetEntries(resourceId);
            // Same ambiguity rule as IsResident: more than one entry throws, and no entry gives a
            // null result.
            if (entries.Count() > 1)
            {
                var message = string.Format("Multiple resources found for \"{0}\".", resourceId);
                Logger.Error(message);
                throw new ResourceException(resourceId, message);
            }
            var entry = entries.SingleOrDefault();
            return GetResource(resourceId, entry);
        }

        /// <inheritdoc />
        public IResourceInfo GetResource(ResourceId resourceId, Type resourceDatabaseType)
        {
            Logger.Trace("Getting resource \"{0}\", database type \"{1}\".", resourceId, resourceDatabaseType.FullName);
            var entry = ResourceDatabase.GetEntry(resourceDatabaseType, resourceId);
            return GetResource(resourceId, entry);
        }

        /// <inheritdoc />
        public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
        {
            Guard.Argument.IsNotNull(resourceMetadata, "resourceMetadata");
            return GetResource(resourceMetadata.ResourceId, resourceMetadata);
        }

        /// <summary>
        /// Common tail of the GetResource overloads; missing metadata returns null rather than
        /// throwing, so callers must null-check the result.
        /// </summary>
        protected virtual IResourceInfo GetResource(ResourceId resourceId, IResourceMetadata resourceMetadata)
        {
            if (resourceMetadata == null)
            {
                Logger.Trace("Resource metadata was not found for \"{0}\".", resourceId);
                return null;
            }

            var result = ResourceProvider.GetResource(resourceMetadata);
            Logger.Trace("Resource returned for \"{0}\" is \"{1}\".", resourceId, result);
            
            return result;
        }
        
    }
}
