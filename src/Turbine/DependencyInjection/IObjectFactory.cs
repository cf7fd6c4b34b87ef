/*
 * Delegate that builds an object from a service provider and an argument array.
 */
using System;

namespace Turbine.DependencyInjection
{
	public delegate object ObjectFactory( IServiceProvider serviceProvider, object[] arguments );
}
