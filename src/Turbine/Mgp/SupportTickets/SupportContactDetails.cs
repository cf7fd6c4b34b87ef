namespace Turbine.Mgp.SupportTickets
{
	using Newtonsoft.Json;

	using System;

	/// <summary>
	/// Support contact details for a region.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SupportContactDetails
	{
		/// <summary>
		/// Setters are private, so these values come only from deserialized JSON; the wire names
		/// must match the service response.
		/// </summary>
		[JsonProperty("phone_number")]
		public string PhoneNumber { get; private set; }

		[JsonProperty("hours")]
		public HoursDetails Hours { get; private set; }
	
		/// <summary>
		/// Represents the support contact operation hours.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		public class HoursDetails
		{
			/// <summary>
			/// The JSON keys say "date" but the values map to start and end times of the support
			/// hours.
			/// </summary>
			[JsonProperty("start_date")]
			public DateTime StartTime { get; private set; }

			[JsonProperty("end_date")]
			public DateTime EndTime { get; private set; }
		}
	}
}
