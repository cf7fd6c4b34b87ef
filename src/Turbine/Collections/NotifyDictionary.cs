/*
 * Forwards dictionary operations to an inner IDictionary and raises CollectionChanged and a
 * "Count" PropertyChanged after successful Add, Remove, indexer-set and Clear calls. Each
 * OnCollectionChanged helper raises the Count notification before the collection event. A
 * dictionary passed to the constructor is used directly, so changes made to it from outside raise
 * no events here. Reads, Keys, Values and enumeration come straight from the inner dictionary.
 */
namespace Turbine.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;

	public class NotifyDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		public NotifyDictionary()
		{
			this.baseDictionary = new Dictionary<TKey, TValue>();
		}

		public NotifyDictionary(IDictionary<TKey, TValue> dictionary)
		{
			this.baseDictionary = dictionary;
		}

		#region Collection Changed
		
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> changedItem)
		{
			this.OnCountChanged();
			
			if ( this.CollectionChanged != null )
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, changedItem));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, KeyValuePair<TKey, TValue> newItem, KeyValuePair<TKey, TValue> oldItem)
		{
			this.OnCountChanged();
			
			if ( this.CollectionChanged != null )
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, IList newItems)
		{
			this.OnCountChanged();
			
			if ( this.CollectionChanged != null )
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItems));
		}
		
		#endregion


		#region Property Changed
		
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if ( this.PropertyChanged != null )
				this.PropertyChanged(this, e);
		}

		/// <summary>
		/// A single static args instance per closed generic type is reused for every Count
		/// notification.
		/// </summary>
		static PropertyChangedEventArgs CountProperty = new PropertyChangedEventArgs("Count");

		private void OnCountChanged()
		{
			this.OnPropertyChanged(NotifyDictionary<TKey, TValue>.CountProperty);
		}

		#endregion

		#region Interface Implementation - IDictionary
		
		/// <summary>
		/// If the inner Add throws, for example on a duplicate key, no event is raised.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			this.baseDictionary.Add(key, value);
			
			this.OnCollectionChanged(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value));
		}

		public bool ContainsKey(TKey key)
		{
			return this.baseDictionary.ContainsKey(key);
		}

		public ICollection<TKey> Keys
		{
			get
			{
				return this.baseDictionary.Keys;
			}
		}

		public bool Remove(TKey key)
		{
			// The null check runs before the inner dictionary is touched.
			if (key == null) throw new ArgumentNullException("key");

			TValue existing;
			// The old value is captured before removal, because the Remove event needs it.
			this.baseDictionary.TryGetValue(key, out existing);
			
			var removed = this.baseDictionary.Remove(key);
			
			if (removed)
			{
				this.OnCountChanged();
				this.OnCollectionChanged(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, existing));
			}
			
			return removed;
		}
		
		public bool TryGetValue(TKey key, out TValue value)
		{
			return this.baseDictionary.TryGetValue(key, out value);
		}
		
		public ICollection<TValue> Values
		{
			get
			{
				return this.baseDictionary.Values;
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				return this.baseDictionary[key];
			}
			set
			{
				TValue existing;
				
				bool found = this.baseDictionary.TryGetValue(key, out existing);
				// Assigning a value that Object.Equals considers equal to the stored one is a
				// no-op, so no events are raised.
				if (found && Object.Equals(existing, value))
					return;
				
				this.baseDictionary[key] = value;
				
				// A brand-new key is reported as Add; an existing key as Replace with the old
				// item.
				if (!found)
				{
					this.OnCollectionChanged(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value));
					return;
				}
				
				this.OnCollectionChanged(NotifyCollectionChangedAction.Replace,
				                         newItem : new KeyValuePair<TKey, TValue>(key, value),
				                         oldItem : new KeyValuePair<TKey, TValue>(key, existing));
			}
		}
		
		#endregion
		
		#region Interface Implementation - ICollection
		
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			this.Add(item.Key, item.Value);
		}

		public void Clear()
		{
			// An already-empty dictionary raises nothing. Otherwise a single Reset event is raised
			// in place of one Remove per entry.
			if (this.baseDictionary.Count > 0)
			{
				this.baseDictionary.Clear();
				
				this.OnCountChanged();
				
				if ( this.CollectionChanged != null )
					this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return this.baseDictionary.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			this.baseDictionary.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return this.baseDictionary.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return this.baseDictionary.IsReadOnly;
			}
		}

		/// <summary>
		/// Removes by key alone; the pair's value is not compared.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return this.Remove(item.Key);
		}

		#endregion
		#region Interface Implementation - IEnumerable

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.baseDictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.baseDictionary.GetEnumerator();
		}
		
		#endregion
		
		IDictionary<TKey, TValue> baseDictionary;
	}
}
