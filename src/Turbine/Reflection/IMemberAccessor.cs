/*
 * Base accessor contract returning the attributes attached to a member for a source.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Reflection
{
	public interface IMemberAccessor
	{
		IEnumerable<Attribute> GetAttributes( object source );
	}
}
