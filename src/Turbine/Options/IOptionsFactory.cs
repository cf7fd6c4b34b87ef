/*
 * Creates an options instance from the service provider; a null result makes CreateOptions fall
 * back to new T().
 */
using System;

namespace Turbine.Options
{
	public interface IOptionsFactory<T> where T : class
	{
		T Create( IServiceProvider serviceProvider );
	}
}
