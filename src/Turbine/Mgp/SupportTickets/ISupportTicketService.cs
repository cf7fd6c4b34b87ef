namespace Turbine.Mgp.SupportTickets
{
	using System.Collections.Generic;

	using Turbine.Threading.Deferrable;

	/// <summary>
	/// Provides access to support tickets.
	/// </summary>
	public interface ISupportTicketService
	{
		/// <summary>
		/// Creates  a ticket deferred.
		/// </summary>
		/// <param name="supportRequest">The support ticket information.</param>
		/// <returns>The promise of the support ticket.</returns>
		IPromise<SupportTicket> CreateTicketDeferred(SupportRequest supportRequest);

		/// <summary>
		/// Gets the last support ticket generated.
		/// </summary>
		/// <returns>The promise of the support ticket.</returns>
		IPromise<SupportTicket> GetLastTicketDeferred();

		/// <summary>
		/// Gets the support contact details deferred.
		/// </summary>
		/// <param name="region">The region to request contact details for.</param>
		/// <returns>The promise of a set of contact details.</returns>
		IPromise<IDictionary<string, SupportContactDetails>> GetSupportContactDetailsDeferred(string region);

        /// <summary>
        /// Gets the support ticket schema deferred.
        /// </summary>
        /// <returns>The promise of the support ticket schema.</returns>
		IPromise<SupportRequestSchema> GetTicketSchemaDeferred();
	}
}
