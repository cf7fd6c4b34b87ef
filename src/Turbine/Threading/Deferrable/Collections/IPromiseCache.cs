/*
 * Declares two keyed promise caches with matching members: one holds untyped IPromise values, the
 * other IPromise<TPromiseType>, and both enumerate as key/value pairs.
 */
namespace Turbine.Threading.Deferrable.Collections {
	using System.Collections.Generic;
	using System;

	public interface IPromiseCache<TKey> : IEnumerable<KeyValuePair<TKey,IPromise>> {
		int Count { get; }
		ICollection<TKey> Keys { get; }
		ICollection<IPromise> Values { get; }
		void Add( TKey key, IPromise promise, bool removeOnComplete = true );
		bool Contains( TKey key );
		void Clear();
		/// <summary>
		/// Get receives a factory delegate instead of a promise instance, and its removeOnComplete
		/// flag defaults to true, as in Add.
		/// </summary>
		IPromise Get( TKey key, Func<IPromise> factory, bool removeOnComplete = true );
		void Remove( TKey key );
	}

	public interface IPromiseCache<TKey,TPromiseType> : IEnumerable<KeyValuePair<TKey,IPromise<TPromiseType>>> {
		int Count { get; }
		ICollection<TKey> Keys { get; }
		ICollection<IPromise<TPromiseType>> Values { get; }
		void Add( TKey key, IPromise<TPromiseType> promise, bool removeOnComplete = true );
		bool Contains( TKey key );
		void Clear();
		IPromise<TPromiseType> Get( TKey key, Func<IPromise<TPromiseType>> factory, bool removeOnComplete = true );
		void Remove( TKey key );
	}

}
