/*
 * Event payload carrying the activity array returned by a calendar fetch.
 */
using System;

namespace ActivitySchedulerServiceClient
{
	public class ActivitiesUpdatedEventArgs : EventArgs
	{
		public ScheduledActivity[] Activities;
	}
}
