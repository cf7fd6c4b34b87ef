namespace Turbine.Mgp.SupportTickets
{
	using System;

	/// <summary>
	/// Represents a support ticket exception.
	/// </summary>
	public class SupportTicketException : MgpServiceException
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="mgpServiceError">The service error.</param>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public SupportTicketException(MgpServiceError mgpServiceError, string message, Exception innerException = null)
			: base(mgpServiceError, message, innerException)
		{
			// NoOp.
		}
	}
}
