/*
 * Hands out property and element accessors and property descriptions, either from an instance or
 * from a Type, filtered by reflection BindingFlags.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Turbine.Reflection
{
	public interface IAccessorProvider
	{
		IPropertyAccessor GetPropertyAccessor( object instance, string propertyName, BindingFlags flags );
		IPropertyAccessor GetPropertyAccessorByType( Type instanceType, string propertyName, BindingFlags flags );
		IEnumerable<PropertyDescription> GetProperties( object instance, BindingFlags flags );
		IEnumerable<PropertyDescription> GetPropertiesByType( Type instanceType, BindingFlags flags );

		IElementAccessor GetElementAccessor( object instance );
	}
}
