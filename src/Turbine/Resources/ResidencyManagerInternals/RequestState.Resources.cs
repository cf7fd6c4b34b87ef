/*
 * Request state for an explicit list of resource metadata. The optional ProgressFactory builds
 * progress from that list, and enumeration walks the same list.
 */
using System;
using System.Collections.Generic;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources.ResidencyManagerInternals
{
	internal class ResourcesRequestState : RequestState
	{
		public ResourcesRequestState(MakeResourcesResidentRequest request, Logging.ILogger logger)
			: base(request, logger)
		{
			Progress = Request.ProgressFactory?.Invoke(request.ResourceMetadatas);
		}

		public new MakeResourcesResidentRequest Request { get { return (MakeResourcesResidentRequest)base.Request; } }

		protected override IEnumerator<IResourceMetadata> CreateEnumerator()
		{
			return Request.ResourceMetadatas.GetEnumerator();
		}
	}
}
