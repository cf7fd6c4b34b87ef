using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Turbine.Collections.NonGeneric
{
	/// <summary>
	/// Represents a collection takes a source <see cref="IEnumerable"/> and adapts it into an <see cref="ICollection"/>.
	/// <para>This class is used when trying to reflect and stuff something typed into an IEnumerable into an ICollection.</para>
	/// </summary>
	public class CollectionAdapter
	{
		public static INonGenericCollection Create( IEnumerable source )
		{
			// A null source gives null rather than an exception.
			if ( source == null ) return null;

			Type sourceType = source.GetType();

			if ( sourceType.ImplementsGeneric( typeof( IList<> ) ) )
			{
				// The arguments come from the runtime type itself, so a List<int> yields int. A
				// non-generic subclass yields none and falls through to the exception.
				Type[] arguments = sourceType.GetTypeInfo().GetGenericArguments();
				if ( arguments != null && arguments.Length == 1 )
				{
					Type closedType = arguments[ 0 ];
					Type[] typeArguments = { closedType };
					Type concreteGenericCollectionType = typeof( IList<> ).MakeGenericType( typeArguments );

					TypeInfo concreteType = typeof( ListAdapter<> ).MakeGenericType( typeArguments ).GetTypeInfo();

					// The ListAdapter constructor is found by its exact IList<T> parameter type.
					INonGenericCollection instance =
						(INonGenericCollection)concreteType.GetConstructor( new Type[] { concreteGenericCollectionType } )
														   .Invoke( new object[] { source } );

					return instance;
				}
			}

			// This is reached for any source that is not a one-argument generic type implementing
			// IList<T>.
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Represents a collection that represents collections of declared typed.
	/// </summary>
	public abstract class CollectionAdapter<TElement>
	{
		protected static void VerifyValue( object value )
		{
			if ( !IsValidValue( value ) )
				throw new ArgumentException( string.Format( "The value \"{0}\" is not of type \"{1}\" and cannot be used in this generic collection.", value, typeof( TElement ) ) );

		}

		protected static bool IsValidValue( object value )
		{
			Type elementType = typeof( TElement );

			if ( ( value == null ) && ( elementType.IsNullable() == false ) ) return false;

			if ( !elementType.IsAssignableFrom( value ) ) return false;

			return true;
		}
	}

	public static class IListExtensions
	{
		public static bool IsValidIndex( this IList list, int index )
		{
			// Valid indexes run from 0 to Count - 1, so an empty list has none.
			return index >= 0 && index < list.Count;
		}
	}
}
