namespace GameClient
{
	/// <summary>
	/// The fields every player event carries; RoninGame stamps them before an event is sent.
	/// </summary>
	public interface ICommonEventData
	{
		string user_id { get; set; }
		long client_timestamp { get; set; }
		int keep_level { get; set; }
		int lord_level { get; set; }
		long player_power { get; set; }
		int player_vip_level { get; set; }
		bool vip_active { get; set; }
		int loc_x { get; set; }
		int loc_y { get; set; }
		long loc_k { get; set; }
		string leige_id { get; set; }
		string allegiance_id { get; set; }
		int dedupe_index { get; set; }
		string sop_name { get; set; }
		string data_version { get; set; }
		string build_version { get; set; }
	}
}
