using System;

namespace Turbine.IO
{
	/// <summary>
	/// The services a format reads and writes with; a nested context also answers from its parent.
	/// </summary>
	public interface ISerializationContext : IServiceProvider
	{
	}
}
