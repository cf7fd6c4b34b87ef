using System;

namespace FeedServiceClient
{
	/// <summary>
	/// Includes details about a feed failure.
	/// </summary>
	public class FeedFailureEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are fixed at construction; either may be null, as the constructor does not
		/// check them.
		/// </summary>
		private readonly string context;
		private readonly Exception exception;

		/// <summary>
		/// Initializes a new instance of the FeedFailueEventArgs class.
		/// </summary>
		/// <param name="context">Context describing where the failure happened.</param>
		/// <param name="exception">Exception which caused the failure.</param>
		public FeedFailureEventArgs(string context, Exception exception)
		{
			// The context is a short label such as "FeedSubscribe" that says which operation
			// failed.
			this.context = context;
			this.exception = exception;
		}

		/// <summary>
		/// Describes where the failure happened.
		/// </summary>
		/// <returns>The context.</returns>
		public string Context
		{
			get
			{
				return this.context;
			}
		}

		/// <summary>
		/// Exception which caused the failure.
		/// </summary>
		/// <returns>The exception.</returns>
		public Exception Exception
		{
			get
			{
				return this.exception;
			}
		}
	}
}
