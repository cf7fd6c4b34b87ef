/*
 * Extends ICollection with object-typed Add, Contains, Clear and Remove, where Remove returns
 * nothing.
 */
using System.Collections;

namespace Turbine.Collections.NonGeneric
{
	public interface INonGenericCollection : ICollection
	{
		void Add( object value );
		bool Contains( object value );
		void Clear();
		void Remove( object value );
	}
}
