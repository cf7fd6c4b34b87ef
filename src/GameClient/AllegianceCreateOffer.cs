/*
 * Stores one analytics event for creating an allegiance offer as a mutable Avro specific record of
 * twenty-two fields behind plain get/set properties. Get and Put translate between schema
 * positions and those properties. Schema hands instances the same statically parsed schema. The
 * schema string, both switches and the properties must therefore list fields in the same order.
 * Positions 0 to 16 follow the layout shared with the neighbouring allegiance records, and 17 to
 * 21 hold the offer details. ToString appends those offer fields after a shared helper's text.
 */
namespace GameClient
{
	public class AllegianceCreateOffer : Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once at type initialization. The last two fields are booleans, so Put expects
		/// boxed Boolean values at positions 20 and 21. vassal_id and liege_id are plain
		/// non-nullable strings, unlike leige_id and allegiance_id, which are unions with null.
		/// </summary>
		public static Avro.Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"AllegianceCreateOffer\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"vassal_id\",\"type\":\"string\"},{\"name\":\"liege_id\",\"type\":\"string\"},{\"name\":\"offer_type\",\"type\":\"string\"},{\"name\":\"is_public_slot\",\"type\":\"boolean\"},{\"name\":\"is_symmetric_offer\",\"type\":\"boolean\"}]}");
		/// <summary>
		/// Declared in schema order and not initialized by any constructor. is_public_slot and
		/// is_symmetric_offer therefore read false until set, which cannot be told apart from an
		/// explicit false.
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
		private string _vassal_id;
		private string _liege_id;
		private string _offer_type;
		private bool _is_public_slot;
		private bool _is_symmetric_offer;

		/// <summary>
		/// Hands out the single static schema, so instances agree on field positions unless a
		/// subclass overrides this virtual getter.
		/// </summary>
		public virtual Avro.Schema Schema
		{
			get
			{
				return AllegianceCreateOffer._SCHEMA;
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

		public string vassal_id
		{
			get
			{
				return this._vassal_id;
			}
			set
			{
				this._vassal_id = value;
			}
		}

		public string liege_id
		{
			get
			{
				return this._liege_id;
			}
			set
			{
				this._liege_id = value;
			}
		}

		public string offer_type
		{
			get
			{
				return this._offer_type;
			}
			set
			{
				this._offer_type = value;
			}
		}

		/// <summary>
		/// Defaults to false when never assigned, so Get(20) then yields a boxed false.
		/// </summary>
		public bool is_public_slot
		{
			get
			{
				return this._is_public_slot;
			}
			set
			{
				this._is_public_slot = value;
			}
		}

		public bool is_symmetric_offer
		{
			get
			{
				return this._is_symmetric_offer;
			}
			set
			{
				this._is_symmetric_offer = value;
			}
		}

		/// <summary>
		/// Boxes each value by position. For instance, after is_public_slot = true, Get(20) returns
		/// a boxed true, and Get(21) returns false if is_symmetric_offer was never set.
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
				case 17: return this.vassal_id;
				case 18: return this.liege_id;
				case 19: return this.offer_type;
				case 20: return this.is_public_slot;
				case 21: return this.is_symmetric_offer;
				// Positions above 21 or below 0 throw AvroRuntimeException; for example, Get(22)
				// fails with Bad index 22 in Get().
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Assigns by position with exact casts. Each cast runs before its setter, so a failed cast
		/// leaves the old value in place.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1: this.client_timestamp = (System.Int64)fieldValue; break;
				case 2: this.keep_level = (System.Int32)fieldValue; break;
				case 3: this.lord_level = (System.Int32)fieldValue; break;
				case 4: this.player_power = (System.Int64)fieldValue; break;
				case 5: this.player_vip_level = (System.Int32)fieldValue; break;
				case 6: this.vip_active = (System.Boolean)fieldValue; break;
				case 7: this.loc_x = (System.Int32)fieldValue; break;
				case 8: this.loc_y = (System.Int32)fieldValue; break;
				case 9: this.loc_k = (System.Int64)fieldValue; break;
				// Position 10 writes leige_id and position 18 writes liege_id. Swapping these
				// indices would put each value into the other field.
				case 10: this.leige_id = (System.String)fieldValue; break;
				case 11: this.allegiance_id = (System.String)fieldValue; break;
				case 12: this.dedupe_index = (System.Int32)fieldValue; break;
				case 13: this.sop_name = (System.String)fieldValue; break;
				case 14: this.data_version = (System.String)fieldValue; break;
				case 15: this.build_version = (System.String)fieldValue; break;
				case 16: this.EventName = (System.String)fieldValue; break;
				case 17: this.vassal_id = (System.String)fieldValue; break;
				case 18: this.liege_id = (System.String)fieldValue; break;
				case 19: this.offer_type = (System.String)fieldValue; break;
				// Needs a boxed Boolean. Put(20, true) works, while Put(20, 1) or Put(20, null)
				// throws, because unboxing neither converts ints nor accepts null.
				case 20: this.is_public_slot = (System.Boolean)fieldValue; break;
				case 21: this.is_symmetric_offer = (System.Boolean)fieldValue; break;
				default: throw new Avro.AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Uses the helper's text for this instance, then adds positions 17 to 21 in order. The
		/// booleans print as True or False through bool.ToString.
		/// </summary>
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendLine($"vassal_id=[{this.vassal_id}]\n");
			sb.AppendLine($"liege_id=[{this.liege_id}]\n");
			sb.AppendLine($"offer_type=[{this.offer_type}]\n");
			sb.AppendLine($"is_public_slot=[{this.is_public_slot}]\n");
			sb.AppendLine($"is_symmetric_offer=[{this.is_symmetric_offer}]\n");
			return sb.ToString();
		}
	}
}
