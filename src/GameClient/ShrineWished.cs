/*
 * Holds one shrine-wish analytics record as an Avro specific record. It has twenty-six plain
 * fields, a parsed schema, and positional Get and Put methods that map schema field indexes 0 to
 * 25 onto the properties. An Avro specific writer reads the record through Schema and Get, and a
 * specific reader fills an instance through Put. Because of that, the case numbers in both
 * switches must follow the field order in _SCHEMA exactly. The first seventeen fields, user_id
 * through EventName, are the same block the two title records below carry, and the nine after them
 * belong to this event only. ToString renders that shared block through a helper, then appends the
 * wish fields.
 */
namespace GameClient
{
	/// <summary>
	/// There is no constructor, so a new instance holds null in every string field and zero or
	/// false in every other field until a caller or Put assigns them.
	/// </summary>
	public class ShrineWished : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Backing fields are plain storage: no property below validates, clamps or converts, so
		/// negative counts or empty strings are kept as given.
		/// </summary>
		private string _user_id;
		/// <summary>
		/// The schema tags this field with timestamp-millis, but the class stores and hands Avro a
		/// raw long with no conversion.
		/// </summary>
		private long _client_timestamp;
		private int _keep_level;
		private int _lord_level;
		private long _player_power;
		private int _player_vip_level;
		private bool _vip_active;
		private int _loc_x;
		private int _loc_y;
		private long _loc_k;
		/// <summary>
		/// This field and _allegiance_id are the only ones the schema declares as a null-or-string
		/// union, so they are the string fields that may legitimately stay null.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		/// <summary>
		/// Fields from here to _gold_paid are specific to this event and sit at schema positions 17
		/// to 25, in this same order.
		/// </summary>
		private string _wish_currency;
		private int _wish_amount;
		private int _wish_multiplier;
		private int _daily_free_wishes;
		private int _other_free_wishes;
		private int _remaining_free_wishes;
		private int _held_blessings;
		private int _held_gold;
		private int _gold_paid;

		/// <summary>
		/// Parsed once, when the type is first used, so a malformed string here surfaces as a
		/// TypeInitializationException on first access rather than at build time. The order of the
		/// fields array fixes every position used by Get and Put: wish_currency is the eighteenth
		/// entry, so it is case 17, and gold_paid, the last, is case 25.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""ShrineWished"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""wish_currency"",""type"":""string""},{""name"":""wish_amount"",""type"":""int""},{""name"":""wish_multiplier"",""type"":""int""},{""name"":""daily_free_wishes"",""type"":""int""},{""name"":""other_free_wishes"",""type"":""int""},{""name"":""remaining_free_wishes"",""type"":""int""},{""name"":""held_blessings"",""type"":""int""},{""name"":""held_gold"",""type"":""int""},{""name"":""gold_paid"",""type"":""int""}]}");
		/// <summary>
		/// Every instance returns the same shared static schema object, which Avro uses to decide
		/// field count and order when walking the record.
		/// </summary>
		public virtual Avro.Schema Schema
		{
			get
			{
				return ShrineWished._SCHEMA;
			}
		}
		/// <summary>
		/// Each property is a direct pass-through to its backing field, and Get and Put go through
		/// these properties rather than the fields.
		/// </summary>
		public string user_id
		{
			get
			{
				return _user_id;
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
				return _client_timestamp;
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
				return _keep_level;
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
				return _lord_level;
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
				return _player_power;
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
				return _player_vip_level;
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
				return _vip_active;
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
				return _loc_x;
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
				return _loc_y;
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
				return _loc_k;
			}
			set
			{
				this._loc_k = value;
			}
		}
		/// <summary>
		/// May be null, which matches the null branch of this field's union in the schema.
		/// </summary>
		public string leige_id
		{
			get
			{
				return _leige_id;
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
				return _allegiance_id;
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
				return _dedupe_index;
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
				return _sop_name;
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
				return _data_version;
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
				return _build_version;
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
				return _EventName;
			}
			set
			{
				this._EventName = value;
			}
		}
		public string wish_currency
		{
			get
			{
				return _wish_currency;
			}
			set
			{
				this._wish_currency = value;
			}
		}
		public int wish_amount
		{
			get
			{
				return _wish_amount;
			}
			set
			{
				this._wish_amount = value;
			}
		}
		public int wish_multiplier
		{
			get
			{
				return _wish_multiplier;
			}
			set
			{
				this._wish_multiplier = value;
			}
		}
		public int daily_free_wishes
		{
			get
			{
				return _daily_free_wishes;
			}
			set
			{
				this._daily_free_wishes = value;
			}
		}
		public int other_free_wishes
		{
			get
			{
				return _other_free_wishes;
			}
			set
			{
				this._other_free_wishes = value;
			}
		}
		public int remaining_free_wishes
		{
			get
			{
				return _remaining_free_wishes;
			}
			set
			{
				this._remaining_free_wishes = value;
			}
		}
		public int held_blessings
		{
			get
			{
				return _held_blessings;
			}
			set
			{
				this._held_blessings = value;
			}
		}
		public int held_gold
		{
			get
			{
				return _held_gold;
			}
			set
			{
				this._held_gold = value;
			}
		}
		public int gold_paid
		{
			get
			{
				return _gold_paid;
			}
			set
			{
				this._gold_paid = value;
			}
		}
		/// <summary>
		/// Returns the property at a zero-based schema position. Value-type fields come back boxed:
		/// Get(1) yields a boxed long and Get(6) a boxed bool. Any position outside 0 to 25,
		/// negatives included, falls to the default branch.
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
			// Positions 10 and 11 can return null, as allowed by their union type in the schema.
			case 10: return this.leige_id;
			case 11: return this.allegiance_id;
			case 12: return this.dedupe_index;
			case 13: return this.sop_name;
			case 14: return this.data_version;
			case 15: return this.build_version;
			case 16: return this.EventName;
			// Positions 17 to 25 are the wish fields, in schema order.
			case 17: return this.wish_currency;
			case 18: return this.wish_amount;
			case 19: return this.wish_multiplier;
			case 20: return this.daily_free_wishes;
			case 21: return this.other_free_wishes;
			case 22: return this.remaining_free_wishes;
			case 23: return this.held_blessings;
			case 24: return this.held_gold;
			case 25: return this.gold_paid;
			// The exception text carries the rejected index, for example "Bad index 26 in Get()".
			default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value by schema position through unboxing casts, so the boxed type must match
		/// exactly. A boxed int passed for position 1, 4 or 9 throws InvalidCastException, and null
		/// passed for any int, long or bool position throws NullReferenceException. String
		/// positions accept null, since casting null to string succeeds.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.user_id = (System.String)fieldValue; break;
			// Positions 1, 4 and 9 need a boxed long, and every other numeric position needs a
			// boxed int.
			case 1: this.client_timestamp = (System.Int64)fieldValue; break;
			case 2: this.keep_level = (System.Int32)fieldValue; break;
			case 3: this.lord_level = (System.Int32)fieldValue; break;
			case 4: this.player_power = (System.Int64)fieldValue; break;
			case 5: this.player_vip_level = (System.Int32)fieldValue; break;
			// Position 6 is the only boolean, and it needs a boxed bool.
			case 6: this.vip_active = (System.Boolean)fieldValue; break;
			case 7: this.loc_x = (System.Int32)fieldValue; break;
			case 8: this.loc_y = (System.Int32)fieldValue; break;
			case 9: this.loc_k = (System.Int64)fieldValue; break;
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			case 17: this.wish_currency = (System.String)fieldValue; break;
			case 18: this.wish_amount = (System.Int32)fieldValue; break;
			case 19: this.wish_multiplier = (System.Int32)fieldValue; break;
			case 20: this.daily_free_wishes = (System.Int32)fieldValue; break;
			case 21: this.other_free_wishes = (System.Int32)fieldValue; break;
			case 22: this.remaining_free_wishes = (System.Int32)fieldValue; break;
			case 23: this.held_blessings = (System.Int32)fieldValue; break;
			case 24: this.held_gold = (System.Int32)fieldValue; break;
			case 25: this.gold_paid = (System.Int32)fieldValue; break;
			// An unknown position throws before anything is stored, so the record is left
			// unchanged.
			default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds a readable dump: the common fields come from
		/// AnalyticEventUtils.CommonDataToString, then one entry per wish field in schema order.
		/// Each format string ends in \n and is passed to AppendLine, so entries are separated by
		/// an empty line. A null wish_currency prints as empty brackets, because string.Format
		/// renders null arguments as an empty string.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(global::AnalyticEventUtils.CommonDataToString(this));
			sb.AppendLine(string.Format("wish_currency =[{0}]\n", this.wish_currency));
			sb.AppendLine(string.Format("wish_amount=[{0}]\n", this.wish_amount));
			sb.AppendLine(string.Format("wish_multiplier=[{0}]\n", this.wish_multiplier));
			sb.AppendLine(string.Format("daily_free_wishes=[{0}]\n", this.daily_free_wishes));
			sb.AppendLine(string.Format("other_free_wishes=[{0}]\n", this.other_free_wishes));
			sb.AppendLine(string.Format("remaining_free_wishes=[{0}]\n", this.remaining_free_wishes));
			sb.AppendLine(string.Format("held_blessings=[{0}]\n", this.held_blessings));
			sb.AppendLine(string.Format("held_gold=[{0}]\n", this.held_gold));
			sb.AppendLine(string.Format("gold_paid=[{0}]\n", this.gold_paid));
			return sb.ToString();
		}
	}
}
