/*
 * A request to make a given list of resources resident at a given priority. It includes a factory
 * that builds the batch progress tracker from that list. The default factory counts every
 * resource, sums the sizes of those that report one, and counts those that do not.
 */
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Resources {
	public class MakeResourcesResidentRequest : MakeResourcesResidentRequestBase {
		private IList<IResourceMetadata> resourceMetadata;
		private int priority;
		/// <summary>
		/// New requests start with DefaultProgressFactory until a caller replaces it.
		/// </summary>
		private System.Func<IList<IResourceMetadata>, MakeResourcesResidentProgress> progressFactory = DefaultProgressFactory;

		public IList<IResourceMetadata> ResourceMetadatas {
			get { return this.resourceMetadata; }
			set { this.SetProperty(ref this.resourceMetadata, value); }
		}

		public int Priority {
			get { return this.priority; }
			set { this.SetProperty(ref this.priority, value); }
		}

		public System.Func<IList<IResourceMetadata>, MakeResourcesResidentProgress> ProgressFactory {
			get { return this.progressFactory; }
			set { this.SetProperty(ref this.progressFactory, value); }
		}


		public MakeResourcesResidentRequest() {
		}

		protected MakeResourcesResidentRequest(MakeResourcesResidentRequest copy) : base(copy) {
			// The list is copied into a new List, so edits to the clone's list leave the source's
			// list alone. The metadata objects themselves are shared. If the source list is null,
			// ToList throws ArgumentNullException.
			this.ResourceMetadatas = copy.ResourceMetadatas.ToList();
			this.Priority = copy.priority;
			this.ProgressFactory = copy.ProgressFactory;
		}

		public override MakeResourcesResidentRequestBase Clone() {
			return new MakeResourcesResidentRequest(this);
		}

		public static MakeResourcesResidentProgress DefaultProgressFactory(IList<IResourceMetadata> resources) {
			var totalResources = resources.Count();
			// For example, three resources of which two report sizes 100 and 300 give totals of 3
			// resources, 400 bytes and 1 without a size.
			var totalBytes = resources.OfType<IResourceMetadataWithSize>().Sum(rmd => rmd.Size);
			var totalResourcesWithoutSizes = resources.Where(rmd => !(rmd is IResourceMetadataWithSize)).Count();
			return new MakeResourcesResidentProgress(totalResources, totalBytes, totalResourcesWithoutSizes);
		}
	}
}
