/*
 * Exposes a typed IList<T> through the non-generic IList interface, forwarding every operation to
 * the wrapped list so changes appear in the source. Setters, Add and Insert check each object
 * against T with the base class's validation and throw ArgumentException on a mismatch before
 * casting, while Contains, IndexOf and Remove treat a mismatched value as absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Turbine.Collections.NonGeneric
{
	/// <summary>
	/// Represents a concrete collection of typed instances created from an <see cref="IList&lt;T&gt;"/>.
	/// </summary>
	/// <typeparam name="T">Represents the type of elements in the collection.</typeparam>
	public class ListAdapter<T> : CollectionAdapter<T>, IList, INonGenericCollection
	{
		IList<T> targetList;

		/// <summary>
		/// Initializes a new instance of <see cref="ListAdapter&lt;T&gt;"/> with the specified <see cref="IList&lt;T&gt;"/> from which it mediates.
		/// </summary>
		public ListAdapter( IList<T> targetList )
		{
			Guard.Argument.IsNotNull( targetList, "targetList" );

			this.targetList = targetList;
		}

		public object this[ int index ]
		{
			get
			{
				return this.targetList[ index ];
			}
			set
			{
				VerifyValue( value );
				this.targetList[ index ] = (T)value;
			}
		}

		public int Count { get { return targetList.Count; } }

		public bool IsFixedSize { get { return false; } }

		public bool IsReadOnly { get { return targetList.IsReadOnly; } }

		public bool IsSynchronized { get { return false; } }

		public object SyncRoot { get { return null; } }

		public void Add( object value )
		{
			VerifyValue( value );
			targetList.Add( (T)value );
		}

		/// <summary>
		/// Returns the new item's position, Count minus one after appending; a list of three items
		/// becomes four and returns 3.
		/// </summary>
		int IList.Add( object value )
		{
			VerifyValue( value );
			targetList.Add( (T)value );
			return targetList.Count - 1;
		}

		public void Clear()
		{
			targetList.Clear();
		}

		public bool Contains( object value )
		{
			// The validity check runs first, so the cast to T is reached only for values that
			// passed it.
			return IsValidValue( value ) && targetList.Contains( (T)value );
		}

		public void CopyTo( Array array, int index )
		{
			foreach ( object item in this )
				array.SetValue( item, index++ );
		}

		public IEnumerator GetEnumerator()
		{
			return targetList.GetEnumerator();
		}

		public int IndexOf( object value )
		{
			if ( !IsValidValue( value ) ) return -1;

			return targetList.IndexOf( (T)value );
		}

		public void Insert( int index, object value )
		{
			VerifyValue( value );
			targetList.Insert( index, (T)value );
		}

		public void Remove( object value )
		{
			if ( IsValidValue( value ) )
				targetList.Remove( (T)value );
		}

		public void RemoveAt( int index )
		{
			targetList.RemoveAt( index );
		}
	}
}
