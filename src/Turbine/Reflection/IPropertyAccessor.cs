/*
 * Accessor for one property of a source object: type, read and write checks, get, set and change
 * tokens.
 */
using System;
using Turbine.ComponentModel;

namespace Turbine.Reflection
{
	public interface IPropertyAccessor : IMemberAccessor
	{
		bool CanGetValue( object source );
		bool CanSetValue( object source );
		Type GetValueType( object source );

		object GetValue( object source );
		void SetValue( object source, object value );

		IChangeToken CreateChangeToken( object source );
	}
}
