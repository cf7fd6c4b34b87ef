/*
 * Holds settings shared by all make-resident requests: an optional cancellation token and two
 * callbacks that take item metadata and return a promise. Subclasses must implement Clone, and the
 * explicit ICloneable.Clone forwards to it.
 */
using System;
using System.Threading;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace Turbine.Resources {
	public abstract class MakeResourcesResidentRequestBase : SealableObject, ICloneable {
		/// <summary>
		/// The token is nullable, so a request with no token can be told apart from one given a
		/// token.
		/// </summary>
		private CancellationToken? cancellationToken;
		private Func<IResourceMetadata, int, CancellationToken, IPromise> itemStarted;
		private Func<IResourceMetadata, int, string, CancellationToken, IPromise> itemCompleted;

		public abstract MakeResourcesResidentRequestBase Clone();

		public CancellationToken? CancellationToken {
			get { return this.cancellationToken; }
			set { this.SetProperty(ref this.cancellationToken, value); }
		}

		public Func<IResourceMetadata, int, CancellationToken, IPromise> ItemStarted {
			get { return this.itemStarted; }
			set { this.SetProperty(ref this.itemStarted, value); }
		}

		public Func<IResourceMetadata, int, string, CancellationToken, IPromise> ItemCompleted {
			get { return this.itemCompleted; }
			set { this.SetProperty(ref this.itemCompleted, value); }
		}

		public MakeResourcesResidentRequestBase() {
		}

		protected MakeResourcesResidentRequestBase(MakeResourcesResidentRequestBase copy) {
			Guard.Argument.IsNotNull(copy, "copy");

			// The callbacks are copied by reference, so the clone and the source call the same
			// delegates. A nullable token is copied by value.
			this.CancellationToken = copy.CancellationToken;
			this.ItemStarted = copy.ItemStarted;
			this.ItemCompleted = copy.ItemCompleted;
		}

		object ICloneable.Clone() {
			return this.Clone();
		}
	}
}
