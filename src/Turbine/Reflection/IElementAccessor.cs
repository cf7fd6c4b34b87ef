/*
 * Accessor for indexed elements, where an object array of indices selects the element for type
 * lookup, read and write checks, get, set and change tokens.
 */
using System;
using Turbine.ComponentModel;

namespace Turbine.Reflection
{
	public interface IElementAccessor : IMemberAccessor
	{
		Type GetElementType( object source, object[] indices );

		bool CanGetValue( object source, object[] indices );
		bool CanSetValue( object source, object[] indices );

		object GetValue( object source, object[] indices );
		void SetValue( object source, object[] indices, object value );
		IChangeToken CreateChangeToken( object source, object[] indices );
	}
}
