/*
 * Lets setup code subscribe to the manager's SendingEvent without giving it the manager itself.
 */
using System;
using static Turbine.Guard;
namespace GameClient
{
	public class AnalyticsManagerOptionsProxy
	{
		private AnalyticsManager AnalyticsManager { get; set; }

		public event EventHandler<AnalyticsSendEventArgs> SendingEvent
		{
			add
			{
				AnalyticsManager.SendingEvent += value;
			}
			remove
			{
				AnalyticsManager.SendingEvent -= value;
			}
		}

		/// <summary>
		/// Internal, so only this assembly, such as AddAnalytics, can create one; a null manager is
		/// rejected.
		/// </summary>
		internal AnalyticsManagerOptionsProxy(AnalyticsManager analyticsManager)
		{
			Argument.IsNotNull(analyticsManager, "analyticsManager");
			AnalyticsManager = analyticsManager;
		}
	}
}
