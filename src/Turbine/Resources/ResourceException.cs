/*
 * Exception carrying the ResourceId involved alongside the message and an optional inner
 * exception.
 */
using System;

namespace Turbine.Resources
{
	public class ResourceException 
		: System.Exception
	{
		public ResourceId ResourceId
		{
			get;
		}

		public ResourceException(ResourceId resourceId, string message, Exception innerException = null)
			: base(message, innerException)
		{
			ResourceId = resourceId;
		}
	}
}
