/*
 * A background variant of the make-resident request. On top of the base settings it holds a filter
 * over resource metadata, a function that gives each resource an int priority, and an
 * AutoResetEvent. All three are copied when the request is cloned.
 */
using System;
using System.Threading;

namespace Turbine.Resources {
	public class MakeResourcesResidentBackgroundRequest : MakeResourcesResidentRequestBase {
		private Func<IResourceMetadata, bool> resourceFilter;
		private Func<IResourceMetadata, int> resourcePriorityGetter;
		private AutoResetEvent refreshEvent;

		public Func<IResourceMetadata, bool> ResourceFilter {
			get { return this.resourceFilter; }
			set { this.SetProperty(ref this.resourceFilter, value); }
		}

		public Func<IResourceMetadata, int> ResourcePriorityGetter {
			get { return this.resourcePriorityGetter; }
			set { this.SetProperty(ref this.resourcePriorityGetter, value); }
		}

		public AutoResetEvent RefreshEvent {
			get { return this.refreshEvent; }
			set { this.SetProperty(ref this.refreshEvent, value); }
		}

		public MakeResourcesResidentBackgroundRequest() {
		}

		/// <summary>
		/// The filter, priority getter and refresh event are copied in addition to the base settings.
		/// </summary>
		protected MakeResourcesResidentBackgroundRequest(MakeResourcesResidentBackgroundRequest copy) : base(copy) {
			// Delegates and the event are reference types, so the clone and the source call the
			// same filter and priority function and share one AutoResetEvent object.
			this.ResourceFilter = copy.ResourceFilter;
			this.ResourcePriorityGetter = copy.ResourcePriorityGetter;
			this.RefreshEvent = copy.RefreshEvent;
		}

		public override MakeResourcesResidentRequestBase Clone() {
			// Cloning goes through the protected copy constructor, so the base settings are copied
			// as well.
			return new MakeResourcesResidentBackgroundRequest(this);
		}
	}
}
