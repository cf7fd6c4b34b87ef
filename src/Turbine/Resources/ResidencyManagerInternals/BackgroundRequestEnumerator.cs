/*
 * Enumerates a resource database's entries for a background residency request. It keeps only
 * entries the request's filter accepts and, when the request has a priority getter, orders them
 * from highest priority to lowest. The query is rebuilt on construction, on Reset, and inside
 * MoveNext whenever the request's refresh event is signaled, so a running consumer sees the new
 * ordering without a new enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Resources.ResidencyManagerInternals
{
	#region Background Request Enumerator
	class BackgroundRequestEnumerator
		: DisposableObject,
		IEnumerator<IResourceMetadata>
	{
		#region Fields
		IEnumerator<IResourceMetadata> resourceEnumerator;
		#endregion

		#region Properties
		public MakeResourcesResidentBackgroundRequest Request { get; private set; }
		public IResourceDatabase ResourceDatabase { get; private set; }
		#endregion

		#region Constructors
		public BackgroundRequestEnumerator(
			MakeResourcesResidentBackgroundRequest request,
			IResourceDatabase resourceDatabase)
		{
			Guard.Argument.IsNotNull(request, "request");
			Guard.Argument.IsNotNull(resourceDatabase, "resourceDatabase");
			this.Request = request;
			this.ResourceDatabase = resourceDatabase;
			this.Refresh();
		}
		#endregion

		#region Base Class Overrides
		/// <summary>
		/// Drops the enumerator, request and database references; any later Current, MoveNext or
		/// Reset call reaches CheckDisposed first.
		/// </summary>
		protected override void OnDisposed()
		{
			this.resourceEnumerator = null;
			this.Request = null;
			this.ResourceDatabase = null;
			base.OnDisposed();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Builds a lazy query, so GetEntries, the filter and the priority getter run only when the
		/// new enumerator is advanced. A null filter accepts every entry. Replacing the enumerator
		/// starts again from the first entry, so entries already yielded can come back.
		/// </summary>
		void Refresh()
		{
			this.CheckDisposed();
			IEnumerable<IResourceMetadata> resourceEnumerable =
				from resourceMetadata in this.ResourceDatabase.GetEntries()
				where
					this.Request.ResourceFilter == null ||
					this.Request.ResourceFilter(resourceMetadata)
				select (IResourceMetadata)resourceMetadata;
				
			if (this.Request.ResourcePriorityGetter != null)
			{
				resourceEnumerable =
					from rm in resourceEnumerable
					orderby this.Request.ResourcePriorityGetter(rm) descending
					select rm;
			}

			this.resourceEnumerator = resourceEnumerable.GetEnumerator();
		}

		public IResourceMetadata Current
		{
			get
			{
				this.CheckDisposed();
				return this.resourceEnumerator.Current;
			}
		}

		object IEnumerator.Current
		{
			get { return this.Current; }
		}

		public bool MoveNext()
		{
			this.CheckDisposed();
			// If a refresh has been requested we update our state accordingly.
			if (this.Request.RefreshEvent?.WaitOne(0) ?? false)
				this.Refresh();
			// The refresh check runs before advancing, so right after a refresh this moves to the
			// first entry of the rebuilt sequence. WaitOne(0) polls without blocking, and a null
			// event counts as no refresh.
			return this.resourceEnumerator.MoveNext();
		}

		public void Reset()
		{
			this.Refresh();
		}
		#endregion
	}
	#endregion
}
