/*
 * Defines an Avro record for one timer-rush analytic event, holding 17 common player and context
 * fields followed by 9 rush-specific fields. The Avro specific reader and writer use the static
 * schema to learn the layout, then move values in and out by position through Get and Put, whose
 * switch cases follow the schema's field order. The constructor fills only the rush-specific
 * fields, so the caller must assign the common fields before the record is written. ToString
 * builds a text dump by combining a shared common-data formatter with the rush fields.
 */
using System;
using System.Text;
using Avro;
using Avro.Specific;

namespace GameClient
{
	/// <summary>
	/// Implements ISpecificRecord so Avro can read and write the record by field position. ToString
	/// passes this instance to AnalyticEventUtils.CommonDataToString.
	/// </summary>
	public class TimerRushed : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// The schema declares 26 fields, and their order fixes the positions 0–25 that Get and Put
		/// switch on. Positions 0–16 run from user_id to EventName, and positions 17–25 are the
		/// timerrushed, gold and net_time_rushed fields. To add, remove or reorder a field, update
		/// this JSON and both switches together, or values will land in the wrong properties. Only
		/// leige_id and allegiance_id are declared as unions with null. Every other string is a
		/// plain Avro string.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""TimerRushed"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""timerrushed_iid"",""type"":""string""},{""name"":""timerrushed_defname"",""type"":""string""},{""name"":""timerrushed_type"",""type"":""string""},{""name"":""timerrushed_target_level"",""type"":""int""},{""name"":""timerrushed_target_start_ts"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""static_curr_gold"",""type"":""long""},{""name"":""paid_curr_freegold"",""type"":""long""},{""name"":""paid_curr_paidgold"",""type"":""long""},{""name"":""net_time_rushed"",""type"":""long""}]}");

		/// <summary>
		/// Each backing field matches one schema field of the same name. String fields stay null
		/// and numeric fields stay 0 until they are assigned.
		/// </summary>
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
		private string _timerrushed_iid;
		private string _timerrushed_defname;
		private string _timerrushed_type;
		private int _timerrushed_target_level;
		private long _timerrushed_target_start_ts;
		private long _static_curr_gold;
		private long _paid_curr_freegold;
		private long _paid_curr_paidgold;
		private long _net_time_rushed;

		/// <summary>
		/// Sets only the nine rush-specific properties. The common fields keep their type defaults
		/// (null strings, zero numbers, false) until the caller assigns them. rushCost goes to
		/// static_curr_gold and rushTimeSeconds goes to net_time_rushed. For example, new
		/// TimerRushed("x", "y", "z", 50) leaves static_curr_gold at 50 and every other numeric
		/// rush field at 0.
		/// </summary>
		public TimerRushed ( string instanceId = "", string friendlyName = "", string instanceType = "", long rushCost = 0L, long freeGold = 0L, long paidGold = 0L, long rushTimeSeconds = 0L, int targetLevel = 0, long targetStart = 0L )
		{
			timerrushed_iid = instanceId;
			timerrushed_defname = friendlyName;
			timerrushed_type = instanceType;
			static_curr_gold = rushCost;
			paid_curr_freegold = freeGold;
			paid_curr_paidgold = paidGold;
			net_time_rushed = rushTimeSeconds;
			timerrushed_target_level = targetLevel;
			timerrushed_target_start_ts = targetStart;
		}

		/// <summary>
		/// Returns the shared static schema, so every instance reports the same 26-field layout to
		/// Avro.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return TimerRushed._SCHEMA;
			}
		}

		/// <summary>
		/// Like the other properties, this is a direct pass-through to its backing field with no
		/// validation. Any value, including null, is stored as given.
		/// </summary>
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

		/// <summary>
		/// The schema declares this as a null-or-string union, so null is a valid value here.
		/// allegiance_id works the same way.
		/// </summary>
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

		public string timerrushed_iid
		{
			get
			{
				return this._timerrushed_iid;
			}
			set
			{
				this._timerrushed_iid = value;
			}
		}

		public string timerrushed_defname
		{
			get
			{
				return this._timerrushed_defname;
			}
			set
			{
				this._timerrushed_defname = value;
			}
		}

		public string timerrushed_type
		{
			get
			{
				return this._timerrushed_type;
			}
			set
			{
				this._timerrushed_type = value;
			}
		}

		public int timerrushed_target_level
		{
			get
			{
				return this._timerrushed_target_level;
			}
			set
			{
				this._timerrushed_target_level = value;
			}
		}

		public long timerrushed_target_start_ts
		{
			get
			{
				return this._timerrushed_target_start_ts;
			}
			set
			{
				this._timerrushed_target_start_ts = value;
			}
		}

		public long static_curr_gold
		{
			get
			{
				return this._static_curr_gold;
			}
			set
			{
				this._static_curr_gold = value;
			}
		}

		public long paid_curr_freegold
		{
			get
			{
				return this._paid_curr_freegold;
			}
			set
			{
				this._paid_curr_freegold = value;
			}
		}

		public long paid_curr_paidgold
		{
			get
			{
				return this._paid_curr_paidgold;
			}
			set
			{
				this._paid_curr_paidgold = value;
			}
		}

		public long net_time_rushed
		{
			get
			{
				return this._net_time_rushed;
			}
			set
			{
				this._net_time_rushed = value;
			}
		}

		/// <summary>
		/// Maps a schema position to its property and returns value types boxed, for example a long
		/// for client_timestamp or a bool for vip_active. Any position outside 0–25 throws
		/// AvroRuntimeException; Get(26), for example, throws "Bad index 26 in Get()".
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
				case 0: return user_id;
				case 1: return client_timestamp;
				case 2: return keep_level;
				case 3: return lord_level;
				case 4: return player_power;
				case 5: return player_vip_level;
				case 6: return vip_active;
				case 7: return loc_x;
				case 8: return loc_y;
				case 9: return loc_k;
				case 10: return leige_id;
				case 11: return allegiance_id;
				case 12: return dedupe_index;
				case 13: return sop_name;
				case 14: return data_version;
				case 15: return build_version;
				case 16: return EventName;
				case 17: return timerrushed_iid;
				case 18: return timerrushed_defname;
				case 19: return timerrushed_type;
				case 20: return timerrushed_target_level;
				case 21: return timerrushed_target_start_ts;
				case 22: return static_curr_gold;
				case 23: return paid_curr_freegold;
				case 24: return paid_curr_paidgold;
				case 25: return net_time_rushed;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Each case unboxes fieldValue with an exact-type cast, so the value must arrive as
		/// exactly that CLR type. For example, Put(1, 5) throws InvalidCastException because the
		/// boxed value is an int but client_timestamp needs a long. Passing null at a value-type
		/// position throws NullReferenceException, while null is accepted at string positions. An
		/// unknown position throws AvroRuntimeException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: user_id = (System.String)fieldValue; break;
				case 1: client_timestamp = (System.Int64)fieldValue; break;
				case 2: keep_level = (System.Int32)fieldValue; break;
				case 3: lord_level = (System.Int32)fieldValue; break;
				case 4: player_power = (System.Int64)fieldValue; break;
				case 5: player_vip_level = (System.Int32)fieldValue; break;
				case 6: vip_active = (System.Boolean)fieldValue; break;
				case 7: loc_x = (System.Int32)fieldValue; break;
				case 8: loc_y = (System.Int32)fieldValue; break;
				case 9: loc_k = (System.Int64)fieldValue; break;
				case 10: leige_id = (System.String)fieldValue; break;
				case 11: allegiance_id = (System.String)fieldValue; break;
				case 12: dedupe_index = (System.Int32)fieldValue; break;
				case 13: sop_name = (System.String)fieldValue; break;
				case 14: data_version = (System.String)fieldValue; break;
				case 15: build_version = (System.String)fieldValue; break;
				case 16: EventName = (System.String)fieldValue; break;
				case 17: timerrushed_iid = (System.String)fieldValue; break;
				case 18: timerrushed_defname = (System.String)fieldValue; break;
				case 19: timerrushed_type = (System.String)fieldValue; break;
				case 20: timerrushed_target_level = (System.Int32)fieldValue; break;
				case 21: timerrushed_target_start_ts = (System.Int64)fieldValue; break;
				case 22: static_curr_gold = (System.Int64)fieldValue; break;
				case 23: paid_curr_freegold = (System.Int64)fieldValue; break;
				case 24: paid_curr_paidgold = (System.Int64)fieldValue; break;
				case 25: net_time_rushed = (System.Int64)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Writes the common fields first through the shared helper, then the nine rush fields.
		/// Each format string already ends in "\n", and AppendLine adds another line terminator, so
		/// a blank line separates the rush entries in the output.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append (AnalyticEventUtils.CommonDataToString (this));
			sb.AppendLine (string.Format ("timerrushed_iid =[{0}]\n", this.timerrushed_iid));
			sb.AppendLine (string.Format ("timerrushed_defname=[{0}]\n", this.timerrushed_defname));
			sb.AppendLine (string.Format ("timerrushed_type=[{0}]\n", this.timerrushed_type));
			sb.AppendLine (string.Format ("timerrushed_target_level=[{0}]\n", this.timerrushed_target_level));
			sb.AppendLine (string.Format ("timerrushed_target_start_ts=[{0}]\n", this.timerrushed_target_start_ts));
			sb.AppendLine (string.Format ("static_curr_gold=[{0}]\n", this.static_curr_gold));
			sb.AppendLine (string.Format ("paid_curr_freegold=[{0}]\n", this.paid_curr_freegold));
			sb.AppendLine (string.Format ("paid_curr_paidgold=[{0}]\n", this.paid_curr_paidgold));
			sb.AppendLine (string.Format ("net_time_rushed=[{0}]\n", this.net_time_rushed));

			return sb.ToString ();
		}
	}
}
