using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Turbine
{
	public static class ExceptionRethrowExtensions
	{
		/// <summary>
		/// Rethrows the exception, keeping its stack trace, after taking it out of the wrappers that carry one
		/// exception (a <see cref="TargetInvocationException"/>, or an <see cref="AggregateException"/> holding a
		/// single inner exception).
		/// </summary>
		public static void RethrowUnpackedException(this Exception exception)
		{
			Guard.Argument.IsNotNull(exception, nameof(exception));

			while (true)
			{
				if (exception is TargetInvocationException && exception.InnerException != null)
				{
					exception = exception.InnerException;
				}
				else if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
				{
					exception = aggregate.InnerExceptions[0];
				}
				else
				{
					break;
				}
			}

			ExceptionDispatchInfo.Capture(exception).Throw();
		}
	}
}
