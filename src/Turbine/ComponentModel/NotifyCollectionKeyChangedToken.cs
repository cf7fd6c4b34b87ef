/*
 * An abstract change token that raises Changed when any removed or added item satisfies the
 * subclass's IsMatch, or on any Reset. The constructor subscribes to the collection, and disposal
 * unsubscribes.
 */
using System;
using System.Collections.Specialized;

namespace Turbine.ComponentModel
{
	public abstract class NotifyCollectionKeyChangedToken : DisposableObject, IChangeToken
	{
		public INotifyCollectionChanged Collection
		{
			get;
			private set;
		}

		public NotifyCollectionKeyChangedToken(INotifyCollectionChanged collection)
		{
			Guard.Argument.IsNotNull(collection, "collection");

			Collection = collection;
			Collection.CollectionChanged += OnCollectionChanged;
		}

		protected override void OnDisposed()
		{
			Collection.CollectionChanged -= OnCollectionChanged;
			Collection = null;

			base.OnDisposed();
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool isMatch = false;

			// Old items are checked first, and new items only if none matched. IsMatch is not
			// called after the first hit.
			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
				{
					if (IsMatch(item))
					{
						isMatch = true;

						break;
					}
				}
			}

			if (!isMatch && e.NewItems != null)
			{
				foreach (var item in e.NewItems)
				{
					if (IsMatch(item))
					{
						isMatch = true;

						break;
					}
				}
			}

			// Reset matches regardless of which items, if any, the event lists.
			if (!isMatch && e.Action == NotifyCollectionChangedAction.Reset)
			{
				isMatch = true;
			}

			if (isMatch)
			{
				OnChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Receives each old or new item as object, and decides whether it concerns this token.
		/// </summary>
		protected abstract bool IsMatch(object entry);

		public event EventHandler<EventArgs> Changed;

		protected virtual void OnChanged(EventArgs args)
		{
			if (this.Changed != null)
			{
				this.Changed(this, args);
			}
		}
	}
}
