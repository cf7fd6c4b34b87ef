/*
 * Carries an event to SendingEvent handlers; setting IsSupressed stops delivery to targets.
 */
using Avro.Specific;
using System;
using static Turbine.Guard;
namespace GameClient
{
	public class AnalyticsSendEventArgs : EventArgs
	{
		public ISpecificRecord Event { get; private set; }

		public bool IsSupressed { get; set; }

		public AnalyticsSendEventArgs(IAnalyticEvent @event, bool isSupressed = false)
		{
			Argument.IsNotNull(@event, "event");
			Event = @event;
			IsSupressed = isSupressed;
		}
	}
}
