using System;

namespace Turbine.Resources {
	public static class IResourceManagerExtensions {
		/// <summary>
		/// Attempt to load a resource from a resource database.  If the
		/// resource does not exist null is returned.
		/// </summary>
		public static IResourceInfo GetResource<TDatabaseType>(this IResourceManager resourceManager, ResourceId resourceId) where TDatabaseType : ResourceDatabaseEntry {
			// Passing the entry type narrows the lookup; a missing resource gives null, not an
			// exception.
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			return resourceManager.GetResource(resourceId, typeof(TDatabaseType));
		}

		/// <summary>
		/// This is shared by both required lookups, so they report a missing resource the same way.
		/// It throws ResourceException with the id and no inner exception.
		/// </summary>
		private static IResourceInfo ValidateResource(ResourceId resourceId, IResourceInfo resourceInfo) {
			if (resourceInfo == null) {
				throw new ResourceException(resourceId, String.Format("Failed to find the required resource \"{0}\".", resourceId), null);
			}
			return resourceInfo;
		}

		/// <summary>
		/// Load a resource from a resource database.  If the resource does not exist an exception is
		/// thrown.
		/// </summary>
		public static IResourceInfo GetRequiredResource(this IResourceManager resourceManager, ResourceId resourceId) {
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			var result = resourceManager.GetResource(resourceId);
			return ValidateResource(resourceId, result);
		}

		/// <summary>
		/// Load a resource from a resource database.  If the resource does not exist an exception is
		/// thrown.
		/// </summary>
		public static IResourceInfo GetRequiredResource<TDatabaseType>(this IResourceManager resourceManager, ResourceId resourceId) where TDatabaseType : ResourceDatabaseEntry {
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			var result = resourceManager.GetResource(resourceId, typeof(TDatabaseType));
			return ValidateResource(resourceId, result);
		}

		/// <summary>
		/// Load a resource from a resource database.  If the resource does not exist or
		/// is not an <see cref="IStreamableResourceInfo"/> null is returned.
		/// </summary>
		public static IStreamableResourceInfo GetStreamableResource(this IResourceManager resourceManager, ResourceId resourceId) {
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			return resourceManager.GetResource(resourceId) as IStreamableResourceInfo;
		}

		/// <summary>
		/// Load a resource from a resource database.  If the resource does not exist or
		/// is not an <see cref="IStreamableResourceInfo"/> null is returned.
		/// </summary>
		public static IStreamableResourceInfo GetStreamableResource<TDatabaseType>(this IResourceManager resourceManager, ResourceId resourceId) where TDatabaseType : ResourceDatabaseEntry {
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			return resourceManager.GetResource(resourceId, typeof(TDatabaseType)) as IStreamableResourceInfo;
		}
	}
}
