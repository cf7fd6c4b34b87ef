using System;

namespace Turbine.Unity.Styling
{
	/// <summary>An exception that is thrown when a token couldn't be tokenized.</summary>
	public class StyleTokenException : Exception
	{
		/// <summary>
		/// RawValue holds the text that failed to tokenize, kept so it can be reported alongside
		/// the message.
		/// </summary>
		public StyleTokenException(string rawValue, string message, Exception innerException = null)
			: base(message, innerException)
		{
			this.RawValue = rawValue;
		}

		public string RawValue{get;}
	}
}
