/*
 * A change token that watches one index of an observable collection. It subscribes in the
 * constructor and, on each CollectionChanged, decides whether the event could have altered the
 * item at Index. If so, it raises Changed. Disposing unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Turbine.ComponentModel
{
	public class NotifyCollectionChangedToken : DisposableObject, IChangeToken
	{
		public INotifyCollectionChanged Collection
		{
			get;
			private set;
		}

		public int Index
		{
			get;
			private set;
		}

		public NotifyCollectionChangedToken(INotifyCollectionChanged collection, int index)
		{
			Guard.Argument.IsNotNull(collection, "collection");

			Collection = collection;
			Collection.CollectionChanged += OnCollectionChanged;

			Index = index;
		}

		/// <summary>
		/// Removes the handler so the collection no longer references this token, then lets the
		/// base class finish disposal.
		/// </summary>
		protected override void OnDisposed()
		{
			Collection.CollectionChanged -= OnCollectionChanged;
			Collection = null;

			base.OnDisposed();
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool isMatch = false;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// An insert at or before Index shifts the watched item. For example, adding at
					// 2 while watching 5 matches, and adding at 6 does not.
					isMatch = e.NewStartingIndex <= Index && e.NewItems.Count > 0;
					break;
				case NotifyCollectionChangedAction.Move:
					int min = Math.Min(e.NewStartingIndex, e.OldStartingIndex);
					// Moving one item from 1 to 4 gives min 1 and max 5, exclusive, so indices 1
					// through 4 match.
					int max = Math.Max(e.NewStartingIndex, e.OldStartingIndex) + e.NewItems.Count;
					isMatch = min <= Index && Index < max;
					break;
				case NotifyCollectionChangedAction.Remove:
					isMatch = e.OldStartingIndex <= Index && e.OldItems.Count > 0;
					break;
				case NotifyCollectionChangedAction.Replace:
					// A same-size replacement touches only its own slots. A size change shifts
					// everything from the earlier start onward.
					if (e.OldItems.Count == e.NewItems.Count)
					{
						isMatch = e.NewStartingIndex <= Index && Index < e.NewStartingIndex + e.NewItems.Count;
					}
					else
					{
						isMatch = Math.Min(e.NewStartingIndex, e.OldStartingIndex) <= Index;
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// A reset may change anything, so it always matches.
					isMatch = true;
					break;
			}

			if (isMatch)
			{
				OnChanged(EventArgs.Empty);
			}
		}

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
