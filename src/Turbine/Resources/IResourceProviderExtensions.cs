namespace Turbine.Resources {
	public static class IResourceProviderExtensions {
		/// <summary>
		/// Loads a particular resource from the provider.  If the resource does not exist or
		/// is not an <see cref="IStreamableResourceInfo"/> null is returned.
		/// </summary>
		public static IStreamableResourceInfo GetStreamableResource(this IResourceProvider resourceProvider, IResourceMetadata resourceMetadata) {
			// Any resource that is not streamable becomes null through the "as" cast.
			Guard.Argument.IsNotNull(resourceProvider, "resourceProvider");
			return resourceProvider.GetResource(resourceMetadata) as IStreamableResourceInfo;
		}
	}
}
