/*
 * Sends each analytics event to a list of targets after first offering it to SendingEvent
 * subscribers, who may suppress it. A handler or target that throws is logged and skipped, so one
 * failure does not stop delivery to the rest.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
	public class AnalyticsManager : IAnalyticsEventTarget
	{
		private ILogger log;

		private EventHandler<AnalyticsSendEventArgs> sendingEvent;

		private List<IAnalyticsEventTarget> targets = new List<IAnalyticsEventTarget>();

		/// <summary>
		/// The logger is resolved from ServiceProvider.Current on first use and cached, so the
		/// provider must be set before the first event is sent.
		/// </summary>
		private ILogger Log => (log ?? (log = ILogManagerExtensions.GetLogger<AnalyticsManager>(ServiceProviderExtensions.GetService<ILogManager>(ServiceProvider.Current))));

        public IList<IAnalyticsEventTarget> Targets => targets;

        public event EventHandler<AnalyticsSendEventArgs> SendingEvent
        {
            add
            {
                sendingEvent += value;
            }
            remove
            {
                sendingEvent -= value;
            }
        }

        public AnalyticsManager()
		{
		}

		public void SendEvent(IAnalyticEvent @event)
		{
			Log.Trace("Sending event {0}", @event.EventName);
			if (sendingEvent != null)
			{
				AnalyticsSendEventArgs analyticsSendEventArgs = new AnalyticsSendEventArgs(@event, isSupressed: false);
				try
				{
					sendingEvent(this, analyticsSendEventArgs);
				}
				catch (Exception arg)
				{
					Log.Error("{0}", arg);
				}
				// Any handler can set IsSupressed on the shared args; when one does, no target
				// receives the event.
				if (analyticsSendEventArgs.IsSupressed)
				{
					return;
				}
			}
			// Targets run in list order; the list is filled when AddAnalytics registers the
			// manager.
			foreach (IAnalyticsEventTarget item in targets)
			{
				try
				{
					item.SendEvent(@event);
				}
				catch (Exception ex)
				{
					Log.Error("{0}", ex);
				}
			}
		}
	}
}
