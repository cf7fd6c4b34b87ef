namespace Turbine.Mgp.SupportTickets
{
	using Newtonsoft.Json;

	using System;

	/// <summary>
	/// Returned both by ticket creation and by the last-ticket lookup; both fields are filled only
	/// from the response JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SupportTicket
	{
		/// <summary>
		/// Unique identifier referencing the issue in the customer service database.
		/// </summary>
		[JsonProperty("reference_code")]
		public string ReferenceCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Date the issue was created.
		/// </summary>
		[JsonProperty("created")]
		public DateTime Created
		{
			get;
			private set;
		}
	}
}
