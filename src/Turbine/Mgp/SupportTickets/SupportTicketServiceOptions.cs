namespace Turbine.Mgp.SupportTickets
{
	/// <summary>
	/// Represents the support ticket service options.
	/// </summary>
	public class SupportTicketServiceOptions : MgpServiceOptions
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public SupportTicketServiceOptions()
		{
			// NoOp
		}
	}
}
