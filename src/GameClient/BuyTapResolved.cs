/*
 * Holds one analytics record about an offer purchase attempt: the player's context plus the offer,
 * store transaction, local price and the currencies, XP and items involved. The Apache Avro
 * library uses it as a specific record: serialization reads each field through Get by its schema
 * position, and deserialization writes fields back through Put. Because of this, the switch cases,
 * the properties and the schema's field list must stay in the same order. Positions 0 to 16 carry
 * the common player context shared with other events, and 17 to 28 hold this event's purchase
 * details. ToString builds a multi-line text form for logs from the common part plus these fields.
 */
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;
using GameShared;

namespace GameClient
{
	/// <summary>
	/// ToString passes the whole instance to AnalyticEventUtils.CommonDataToString, which renders
	/// the shared context fields, so this class only formats its own event-specific fields.
	/// </summary>
	public class BuyTapResolved : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{

		/// <summary>
		/// Backing fields from _user_id to _EventName are the common context fields at schema
		/// positions 0 to 16; the fields after them belong only to this event.
		/// </summary>
		private string _user_id;
		/// <summary>
		/// Kept as a raw long; the schema attaches logicalType timestamp-millis to this field, as
		/// it does to offer_endtime.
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
		/// Declared in the schema as a union of null and string, so null is a valid value here; the
		/// same holds for _allegiance_id.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _offer_defname;
		private string _transaction_id;
		private long _offer_endtime;
		private string _store_platform;
		private string _locale;
		private string _currency;
		/// <summary>
		/// Nullable because the schema declares a union of null and double, so a missing price is
		/// written as the null branch rather than as zero.
		/// </summary>
		private double? _gross_local; 
		/// <summary>
		/// The three maps are plain Avro maps with long values and no null branch, so the schema
		/// allows no null for them when the record is written.
		/// </summary>
		private Dictionary<string, long> _wallet_currency;
		private Dictionary<string, long> _purchased_xp_gained; 
		private Dictionary<string, long> _purchased_items;
		/// <summary>
		/// Nullable like _leige_id, but its union lists string before null, so the branch numbers
		/// in the encoded data are swapped compared with those fields.
		/// </summary>
		private string _offerbuytap_pairing_id;
		private bool _just_purchased; 

		/// <summary>
		/// Parsed once at type initialization and shared by every instance; if the JSON failed to
		/// parse, first use of the type would fail with a type initialization error. The field
		/// order here defines the positions used by Get and Put.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""BuyTapResolved"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""offer_defname"",""type"":""string""},{""name"":""transaction_id"",""type"":""string""},{""name"":""offer_endtime"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""store_platform"",""type"":""string""},{""name"":""locale"",""type"":""string""},{""name"":""currency"",""type"":""string""},{""name"":""gross_local"",""type"":[""null"",""double""]},{""name"":""wallet_currency"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""purchased_xp_gained"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""purchased_items"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""offerbuytap_pairing_id"",""type"":[""string"",""null""]},{""name"":""just_purchased"",""type"":""boolean""}]}");
		/// <summary>
		/// Virtual, and it returns the static schema, so every instance reports the same Schema
		/// object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return BuyTapResolved._SCHEMA;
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
		public string offer_defname
		{
			get
			{
				return this._offer_defname;
			}
			set
			{
				this._offer_defname = value;
			}
		}
		public string transaction_id
		{
			get
			{
				return this._transaction_id;
			}
			set
			{
				this._transaction_id = value;
			}
		}
		public long offer_endtime
		{
			get
			{
				return this._offer_endtime;
			}
			set
			{
				this._offer_endtime = value;
			}
		}
		public string store_platform
		{
			get
			{
				return this._store_platform;
			}
			set
			{
				this._store_platform = value;
			}
		}
		public string locale
		{
			get
			{
				return this._locale;
			}
			set
			{
				this._locale = value;
			}
		}
		public string currency
		{
			get
			{
				return this._currency;
			}
			set
			{
				this._currency = value;
			}
		}
		public double? gross_local
		{
			get
			{
				return this._gross_local;
			}
			set
			{
				this._gross_local = value;
			}
		}
		public Dictionary<string, long> wallet_currency
		{
			get
			{
				return this._wallet_currency;
			}
			set
			{
				this._wallet_currency = value;
			}
		}
		public Dictionary<string, long> purchased_xp_gained
		{
			get
			{
				return this._purchased_xp_gained;
			}
			set
			{
				this._purchased_xp_gained = value;
			}
		}
		public Dictionary<string, long> purchased_items
		{
			get
			{
				return this._purchased_items;
			}
			set
			{
				this._purchased_items = value;
			}
		}
		public string offerbuytap_pairing_id
		{
			get
			{
				return this._offerbuytap_pairing_id;
			}
			set
			{
				this._offerbuytap_pairing_id = value;
			}
		}
		public bool just_purchased
		{
			get
			{
				return this._just_purchased;
			}
			set
			{
				this._just_purchased = value;
			}
		}
		/// <summary>
		/// Returns the field at a schema position, boxing value types; gross_local comes back as a
		/// boxed double or as null. Positions outside 0 to 28 throw, e.g. Get(29) raises
		/// AvroRuntimeException with the message "Bad index 29 in Get()".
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
			case 17: return this.offer_defname;
			case 18: return this.transaction_id;
			case 19: return this.offer_endtime;
			case 20: return this.store_platform;
			case 21: return this.locale;
			case 22: return this.currency;
			case 23: return this.gross_local;
			case 24: return this.wallet_currency;
			case 25: return this.purchased_xp_gained;
			case 26: return this.purchased_items;
			case 27: return this.offerbuytap_pairing_id;
			case 28: return this.just_purchased;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value by schema position using direct casts, so the boxed type must match
		/// exactly: a boxed int passed for position 1 (a long) throws InvalidCastException rather
		/// than being widened. Null is accepted for the string, map and gross_local positions, but
		/// null for an int, long or bool position throws. Unknown positions throw
		/// AvroRuntimeException, as in Get.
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
			case 17: this.offer_defname = (string)fieldValue; break;
			case 18: this.transaction_id = (string)fieldValue; break;
			case 19: this.offer_endtime = (long)fieldValue; break;
			case 20: this.store_platform = (string)fieldValue; break;
			case 21: this.locale = (string)fieldValue; break;
			case 22: this.currency = (string)fieldValue; break;
			// Unboxes to double?, so both a boxed double and null are accepted here.
			case 23: this.gross_local = (double?)fieldValue; break;
			case 24: this.wallet_currency = (Dictionary<string, long>)fieldValue; break;
			case 25: this.purchased_xp_gained = (Dictionary<string, long>)fieldValue; break;
			case 26: this.purchased_items = (Dictionary<string, long>)fieldValue; break;
			case 27: this.offerbuytap_pairing_id = (string)fieldValue; break;
			case 28: this.just_purchased = (bool)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		///  More user friendly, multi-lined stringification
		/// </summary>
		/// <returns></returns>
		public override string ToString()
        {
            // Starts with the shared context text, then appends this event's fields in its own
            // order, which differs from schema order by putting the three maps last.
            var sb = new StringBuilder();
            sb.Append(AnalyticEventUtils.CommonDataToString(this));

            // Each format string already ends in a newline and AppendLine adds another, so entries
            // are separated by a blank line.
            sb.AppendLine(string.Format("offer_defname=[{0}]\n", this.offer_defname));

            sb.AppendLine(string.Format("transaction_id=[{0}]\n", this.transaction_id));

            sb.AppendLine(string.Format("offer_endtime=[{0}]\n", this.offer_endtime));

            sb.AppendLine(string.Format("store_platform=[{0}]\n", this.store_platform));

            sb.AppendLine(string.Format("locale=[{0}]\n", this.locale));

            sb.AppendLine(string.Format("currency=[{0}]\n", this.currency));

            sb.AppendLine(string.Format("gross_local=[{0}]\n", this.gross_local));

            sb.AppendLine(string.Format("offerbuytap_pairing_id=[{0}]\n", this.offerbuytap_pairing_id));

            sb.AppendLine(string.Format("just_purchased=[{0}]\n", this.just_purchased));

            // Each map is rendered by the Stringify extension on the line after its label,
            // followed by the same blank-line spacing.
            sb.AppendLine(string.Format("wallet_currency\n{0}\n", this.wallet_currency.Stringify()));

            sb.AppendLine(string.Format("purchased_xp_gained\n{0}\n", this.purchased_xp_gained.Stringify()));

            sb.AppendLine(string.Format("purchased_items\n{0}\n", this.purchased_items.Stringify()));

            return sb.ToString();
        }
	}

}
