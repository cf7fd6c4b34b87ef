using Newtonsoft.Json;
using System;
using Turbine.ComponentModel;

namespace ActivitySchedulerServiceClient.Response
{
	/// <summary>
	/// Response object for the calendar request.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GetCalendarResponse : NotificationObject
	{
		/// <summary>
		/// Assigned only through the setter, so the stored array is always sorted.
		/// </summary>
		private ScheduledActivity[] scheduledActivities;

		[JsonProperty("activities")]
		public ScheduledActivity[] ScheduledActivities
		{
			get { return scheduledActivities; }
			set
			{
				// always sort the activities ensure lowest sort order is first
				if (value != null)
					Array.Sort(value, (t1, t2) => t1 == null ? t2 == null ? 0 : 1 : t2 == null ? -1 : t1.SortOrder.CompareTo(t2.SortOrder));

				SetProperty(ref scheduledActivities, value, "ScheduledActivities");
			}
		}
	}
}
