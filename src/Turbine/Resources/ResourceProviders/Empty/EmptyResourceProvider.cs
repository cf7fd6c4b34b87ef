/*
 * A provider with no resources: every lookup returns null and nothing is resident. One shared
 * instance serves every use.
 */
namespace Turbine.Resources.ResourceProviders.Empty
{
	public class EmptyResourceProvider
		: IResourceProvider
	{
		public static readonly IResourceProvider Instance = new EmptyResourceProvider();


		#region IResourceProvider Members
		public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			return null;
		}

		public bool IsResident(IResourceMetadata resourceMetadata)
		{
			return false;
		}
		#endregion
	}
}
