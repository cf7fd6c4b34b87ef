/*
 * Holds a background residency request together with the resource database its entries are drawn
 * from.
 */
using System.Collections.Generic;
using Turbine.Logging;

namespace Turbine.Resources.ResidencyManagerInternals
{
	class BackgroundRequestState : RequestState
	{
		/// <summary>
		/// Narrows the base request to the background request type this state was built with.
		/// </summary>
		public new MakeResourcesResidentBackgroundRequest Request => (MakeResourcesResidentBackgroundRequest)base.Request;
		public override bool IsBackgroundRequest => true;
		public IResourceDatabase ResourceDatabase { get; }

		public BackgroundRequestState(MakeResourcesResidentBackgroundRequest request, IResourceDatabase resourceDatabase, ILogger logger)
			: base(request, logger)
		{
			Guard.Argument.IsNotNull(resourceDatabase, nameof(resourceDatabase));
			this.ResourceDatabase = resourceDatabase;
		}

		/// <summary>
		/// Each call returns a fresh enumerator that filters and orders the database entries for
		/// this request.
		/// </summary>
		protected override IEnumerator<IResourceMetadata> CreateEnumerator()
		{
			return new BackgroundRequestEnumerator(this.Request, this.ResourceDatabase);
		}
	}
}
