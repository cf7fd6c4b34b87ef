/*
 * Decorates a provider so that only metadata passing the filter can be found. Rejected metadata
 * reports not resident and yields null without reaching the target.
 */
using System;
using Turbine.Diagnostics;

namespace Turbine.Resources.ResourceProviders.Filtered
{
	public class FilteredResourceProvider : ResourceProviderDecorator
	{
		public Func<IResourceMetadata, bool> Filter { get; }

		public FilteredResourceProvider(IResourceProvider target, Func<IResourceMetadata, bool> filter)
			: base(target)
		{
			Guard.Argument.IsNotNull(filter, nameof(filter));
			this.Filter = filter;
		}

		public override bool IsResident(IResourceMetadata resourceMetadata)
		{
			// Short-circuits, so the target is not queried when the filter rejects the metadata.
			return this.Filter(resourceMetadata) && base.IsResident(resourceMetadata);
		}

		public override IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			if (!this.Filter(resourceMetadata))
				return null;

			return base.GetResource(resourceMetadata);
		}
	}
}
