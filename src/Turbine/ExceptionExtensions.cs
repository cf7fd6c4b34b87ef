using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Turbine
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Throws the inner exception of a reflection call with its original stack trace; returns
		/// normally only when there is no inner exception.
		/// </summary>
		public static void RethrowInnerException(this TargetInvocationException exception)
		{
			if (exception?.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
			}
		}
	}
}
