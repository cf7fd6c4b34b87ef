/*
 * Gives callers a stable provider whose target can be swapped at any time. Value returns the inner
 * holder, a decorator whose target is changed through the Target property. Anyone holding Value or
 * this object sees later target changes. IsResident and GetResource forward to the holder, which
 * uses the current target.
 */
namespace Turbine.Resources.ResourceProviders.Managed
{
	public class ManagedResourceProvider : IResourceProvider
	{
		class ManagedResourceProviderHolder : ResourceProviderDecorator
		{
			#region Constructors
			/// <summary>
			/// Starts with no target until Target is set.
			/// </summary>
			public ManagedResourceProviderHolder()
				: base(null)
			{
			}
			#endregion

			#region Methods
			public void SetTarget(IResourceProvider target)
			{
				this.Target = target;
			}
			#endregion
		}

		private ManagedResourceProviderHolder managedResourceProviderHolder;

		#region Properties
		public IResourceProvider Value
		{
			get { return this.managedResourceProviderHolder; }
		}

		public IResourceProvider Target
		{
			get { return this.managedResourceProviderHolder.Target; }
			set { this.managedResourceProviderHolder.SetTarget(value); }
		}
		#endregion

		#region Constructors
		public ManagedResourceProvider()
		{
			this.managedResourceProviderHolder = new ManagedResourceProviderHolder();
		}
		#endregion

		#region IResourceProvider Members
		public bool IsResident(IResourceMetadata resourceMetadata)
		{
			return this.managedResourceProviderHolder.IsResident(resourceMetadata);
		}

		public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			return this.managedResourceProviderHolder.GetResource(resourceMetadata);
		}
		#endregion
	}
}
