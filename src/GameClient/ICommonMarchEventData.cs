/*
 * Declares the march fields shared by the march analytics events as settable properties, so code
 * can fill them on any event that implements this. sop_shield and destination_keep_level can be
 * left without a value; the other numeric fields cannot be null.
 */
using System;
using System.Collections.Generic;

namespace GameClient
{
	/// <summary>
	/// The fields shared by the march events.
	/// </summary>
	public interface ICommonMarchEventData
	{
		string march_iid { get; set; }
		int destination_x { get; set; }
		int destination_y { get; set; }
		string destination_defname { get; set; }
		Nullable<long> sop_shield { get; set; }
		float march_distance { get; set; }
		float march_speed { get; set; }
		string march_type { get; set; }
		string destination_iid { get; set; }
		int destination_level { get; set; }
		Nullable<int> destination_keep_level { get; set; }
		string group_allegiance { get; set; }
		int march_capacity { get; set; }
		int marching_total { get; set; }
		/// <summary>
		/// Counts of marching troops keyed by string; marching_total is a separate field.
		/// </summary>
		Dictionary<string, int> marching_troops { get; set; }
		long march_start_ts { get; set; }
		long march_end_ts { get; set; }
		float buff_marching_speed { get; set; }
		float buff_marching_capacity { get; set; }
		long stamina_consumed { get; set; }
		long stamina_available { get; set; }
	}
}
