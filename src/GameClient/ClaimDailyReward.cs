/*
 * Records an analytics event for claiming a daily reward: the same player context fields as other
 * events, plus the claimed day, rewarded amounts keyed by name, and the reward track as text. The
 * constructor merges a RewardListing's item and experience lists into one map and turns the enum
 * into its name. It leaves the common context fields at their defaults, so they must be assigned
 * afterwards through the properties. Get and Put expose the 20 fields to Avro by schema position,
 * so their cases must follow the schema's field order. ToString prints the result for logs.
 */
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;

namespace GameClient
{
	public class ClaimDailyReward : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{

		private string _user_id;
		private long _client_timestamp;
		private int _keep_level;
		private int _lord_level;
		private long _player_power;
		private int _player_vip_level;
		private bool _vip_active;
		private int _loc_x;
		private int _loc_y;
		private long _loc_k;
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private long _day_claimed;
		private Dictionary<string, long> _reward_item; 
		private string _reward_type; 

		/// <summary>
		/// Defines the 20 field positions used by Get and Put; the first 17 match the common fields
		/// that BuyTapResolved also declares.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""ClaimDailyReward"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""day_claimed"",""type"":""long""},{""name"":""reward_item"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""reward_type"",""type"":""string""}]}");
		
		/// <summary>
		/// Only the name of the value reaches the record, through reward_type; the numeric values
		/// are never serialized.
		/// </summary>
		public enum RewardType
		{
			Cumulative=0,
			Consecutive,
		}

		/// <summary>
		/// Builds only the event-specific part. For a listing with items gold=500 and experience
		/// hero_xp=50, reward_item becomes {gold:500, hero_xp:50}. If rewardListing is null,
		/// reward_item stays null; if the listing exists but both lists are null, reward_item is an
		/// empty map.
		/// </summary>
		public ClaimDailyReward(int dayClaimed, ServiceClients.Shared.RewardListing rewardListing, RewardType type)
		{
			// The int day is widened to the schema's long field.
			day_claimed = dayClaimed;
			if (rewardListing != null)
			{
				// Items and Experience share this one map, and Dictionary.Add throws
				// ArgumentException on a repeated key, so a name appearing twice in either list,
				// or in both, aborts construction.
				reward_item = new Dictionary<string, long>();
				if (rewardListing.Items != null)
				{
					for (int i = 0; i < rewardListing.Items.Count; i++)
					{
						reward_item.Add(rewardListing.Items[i].Name, rewardListing.Items[i].Quantity);
					}
				}
			
				if (rewardListing.Experience != null)
				{
					for (int i = 0; i < rewardListing.Experience.Count; i++)
					{
						reward_item.Add(rewardListing.Experience[i].Name, rewardListing.Experience[i].Quantity);
					}
				}
			}

			// Stores the enum name, e.g. RewardType.Consecutive gives "Consecutive"; a value
			// outside the enum turns into its number as text.
			this.reward_type = type.ToString();
		}

		public virtual Schema Schema
		{
			get
			{
				return ClaimDailyReward._SCHEMA;
			}
		}
		public string user_id
		{
			get
			{
				return this._user_id;
			}
			set
			{
				this._user_id = value;
			}
		}
		public long client_timestamp
		{
			get
			{
				return this._client_timestamp;
			}
			set
			{
				this._client_timestamp = value;
			}
		}
		public int keep_level
		{
			get
			{
				return this._keep_level;
			}
			set
			{
				this._keep_level = value;
			}
		}
		public int lord_level
		{
			get
			{
				return this._lord_level;
			}
			set
			{
				this._lord_level = value;
			}
		}
		public long player_power
		{
			get
			{
				return this._player_power;
			}
			set
			{
				this._player_power = value;
			}
		}
		public int player_vip_level
		{
			get
			{
				return this._player_vip_level;
			}
			set
			{
				this._player_vip_level = value;
			}
		}
		public bool vip_active
		{
			get
			{
				return this._vip_active;
			}
			set
			{
				this._vip_active = value;
			}
		}
		public int loc_x
		{
			get
			{
				return this._loc_x;
			}
			set
			{
				this._loc_x = value;
			}
		}
		public int loc_y
		{
			get
			{
				return this._loc_y;
			}
			set
			{
				this._loc_y = value;
			}
		}
		public long loc_k
		{
			get
			{
				return this._loc_k;
			}
			set
			{
				this._loc_k = value;
			}
		}
		public string leige_id
		{
			get
			{
				return this._leige_id;
			}
			set
			{
				this._leige_id = value;
			}
		}
		public string allegiance_id
		{
			get
			{
				return this._allegiance_id;
			}
			set
			{
				this._allegiance_id = value;
			}
		}
		public int dedupe_index
		{
			get
			{
				return this._dedupe_index;
			}
			set
			{
				this._dedupe_index = value;
			}
		}
		public string sop_name
		{
			get
			{
				return this._sop_name;
			}
			set
			{
				this._sop_name = value;
			}
		}
		public string data_version
		{
			get
			{
				return this._data_version;
			}
			set
			{
				this._data_version = value;
			}
		}
		public string build_version
		{
			get
			{
				return this._build_version;
			}
			set
			{
				this._build_version = value;
			}
		}
		public string EventName
		{
			get
			{
				return this._EventName;
			}
			set
			{
				this._EventName = value;
			}
		}
		public long day_claimed
		{
			get
			{
				return this._day_claimed;
			}
			set
			{
				this._day_claimed = value;
			}
		}
		/// <summary>
		/// A map with long values and no null branch in the schema.
		/// </summary>
		public Dictionary<string, long> reward_item { get { return this._reward_item; } set {  this._reward_item = value; } }
		public string reward_type { get { return this._reward_type; } set { this._reward_type = value; } }
		/// <summary>
		/// Uses the same position contract as Put below: 0 to 16 are the common fields, 17 to 19
		/// the daily reward fields, and any other index throws AvroRuntimeException.
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.user_id;
			case 1: return this.client_timestamp;
			case 2: return this.keep_level;
			case 3: return this.lord_level;
			case 4: return this.player_power;
			case 5: return this.player_vip_level;
			case 6: return this.vip_active;
			case 7: return this.loc_x;
			case 8: return this.loc_y;
			case 9: return this.loc_k;
			case 10: return this.leige_id;
			case 11: return this.allegiance_id;
			case 12: return this.dedupe_index;
			case 13: return this.sop_name;
			case 14: return this.data_version;
			case 15: return this.build_version;
			case 16: return this.EventName;
			case 17: return this.day_claimed;
			case 18: return this.reward_item;
			case 19: return this.reward_type;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// The direct casts require exact boxed types: day_claimed must arrive as a boxed long, and
		/// a boxed int throws InvalidCastException even though the constructor takes an int.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.user_id = (string)fieldValue; break;
			case 1: this.client_timestamp = (long)fieldValue; break;
			case 2: this.keep_level = (int)fieldValue; break;
			case 3: this.lord_level = (int)fieldValue; break;
			case 4: this.player_power = (long)fieldValue; break;
			case 5: this.player_vip_level = (int)fieldValue; break;
			case 6: this.vip_active = (bool)fieldValue; break;
			case 7: this.loc_x = (int)fieldValue; break;
			case 8: this.loc_y = (int)fieldValue; break;
			case 9: this.loc_k = (long)fieldValue; break;
			case 10: this.leige_id = (string)fieldValue; break;
			case 11: this.allegiance_id = (string)fieldValue; break;
			case 12: this.dedupe_index = (int)fieldValue; break;
			case 13: this.sop_name = (string)fieldValue; break;
			case 14: this.data_version = (string)fieldValue; break;
			case 15: this.build_version = (string)fieldValue; break;
			case 16: this.EventName = (string)fieldValue; break;
			case 17: this.day_claimed = (long)fieldValue; break;
			case 18: this.reward_item = (Dictionary<string,long>)fieldValue;break;
			case 19: this.reward_type = (string)fieldValue;break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		///  More user friendly, multi-lined stringification
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Prints the common context first, then the day, one line per reward entry and the
			// reward type.
			var sb = new StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));

			sb.AppendLine(string.Format("day_claimed=[{0}]\n", this.day_claimed));
			// Iterates reward_item directly, so it needs reward_item to be non-null, as it is
			// whenever the constructor received a listing; an entry gold=500 prints as reward_item
			// =[gold]=>[500].
			foreach (var r in this.reward_item)
			{
				sb.AppendLine(string.Format("reward_item =[{0}]=>[{1}]\n", r.Key, r.Value));
			}
			sb.AppendLine(string.Format("reward_type=[{0}]\n", this.reward_type));

			return sb.ToString();
		}
	}
}
