/*
 * Defines two Avro specific records for client analytics events: a store item purchase and a
 * failed purchase tap. Each class parses its JSON schema once into a static Schema and keeps a
 * backing field for every schema field. Get and Put map the schema's field positions 0–25 to those
 * fields, so a generic Avro reader or writer can move values by index. Positions follow the order
 * of the fields in the schema JSON, and in both classes positions 0–16 hold the same common
 * fields. ToString prints those common fields through AnalyticEventUtils.CommonDataToString, then
 * appends the type-specific fields.
 */
using Avro.IO;
using Avro.Specific;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Avro;
using GameShared;

namespace GameClient
{
	/// <summary>
	/// Purchase record for one store item, with the item identity, the quantity, the gold cost
	/// split into free and paid gold, and a map of currency items gained. Positions 17–25 in Get
	/// and Put are the fields specific to this event.
	/// </summary>
	public class BuyStoreItem : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed when the type is first initialized; if the JSON were malformed, the parse
		/// exception would surface as a TypeInitializationException on first use of BuyStoreItem.
		/// Every Get/Put case index must match a field's place in this fields array, so adding or
		/// reordering a field here means renumbering both switches.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"BuyStoreItem\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"tab_type\",\"type\":\"string\"},{\"name\":\"item_defname\",\"type\":\"string\"},{\"name\":\"item_iid\",\"type\":\"long\"},{\"name\":\"count_of_item\",\"type\":\"long\"},{\"name\":\"cost_curr_gold\",\"type\":\"long\"},{\"name\":\"paid_curr_freegold\",\"type\":\"long\"},{\"name\":\"paid_curr_paidgold\",\"type\":\"long\"},{\"name\":\"get_and_use\",\"type\":\"boolean\"},{\"name\":\"currency_items_gained\",\"type\":{\"type\":\"map\",\"values\":\"long\"}}]}");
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
		/// <summary>
		/// The schema makes this field and allegiance_id unions of null and string, so null is a
		/// legal value for them; the other string fields have no null branch.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private string _tab_type;
		private string _item_defname;
		private long _item_iid;
		private long _count_of_item;
		private long _cost_curr_gold;
		private long _paid_curr_freegold;
		private long _paid_curr_paidgold;
		private bool _get_and_use;
		/// <summary>
		/// Backs the schema's map-of-long field; Avro map keys are always strings, which matches
		/// the Dictionary key type.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, long> _currency_items_gained;
		/// <summary>
		/// Returns the static schema, so every instance reports the same schema unless _SCHEMA
		/// itself is replaced.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return BuyStoreItem._SCHEMA;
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
		public string tab_type
		{
			get
			{
				return this._tab_type;
			}
			set
			{
				this._tab_type = value;
			}
		}
		public string item_defname
		{
			get
			{
				return this._item_defname;
			}
			set
			{
				this._item_defname = value;
			}
		}
		public long item_iid
		{
			get
			{
				return this._item_iid;
			}
			set
			{
				this._item_iid = value;
			}
		}
		public long count_of_item
		{
			get
			{
				return this._count_of_item;
			}
			set
			{
				this._count_of_item = value;
			}
		}
		public long cost_curr_gold
		{
			get
			{
				return this._cost_curr_gold;
			}
			set
			{
				this._cost_curr_gold = value;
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
		public bool get_and_use
		{
			get
			{
				return this._get_and_use;
			}
			set
			{
				this._get_and_use = value;
			}
		}
		public System.Collections.Generic.Dictionary<string, long> currency_items_gained
		{
			get
			{
				return this._currency_items_gained;
			}
			set
			{
				this._currency_items_gained = value;
			}
		}
		/// <summary>
		/// Every parameter is optional, and only the purchase-specific fields are set here; the
		/// common fields (user_id, timestamps, levels, location and so on) keep their defaults of
		/// null, zero or false until assigned. The parameter order puts paid_curr_paidgold before
		/// paid_curr_freegold, the reverse of the schema. With positional arguments,
		/// BuyStoreItem(5, "sword", "shop", 2, 100, 60, 40) sets paid_curr_paidgold to 60 and
		/// paid_curr_freegold to 40.
		/// </summary>
		public BuyStoreItem(long item_iid = 0, string item_defname = "", string tab_type = "", long count_of_item = 0, long cost_curr_gold = 0, long paid_curr_paidgold = 0, long paid_curr_freegold = 0, bool get_and_use = false)
		{
			this.item_iid = item_iid;
			this.item_defname = item_defname;
			this.tab_type = tab_type;
			this.count_of_item = count_of_item;
			this.cost_curr_gold = cost_curr_gold;
			this.paid_curr_paidgold = paid_curr_paidgold;
			this.paid_curr_freegold = paid_curr_freegold;
			this.get_and_use = get_and_use;
			// Always starts as a new empty map, so ToString and serialization get a dictionary,
			// not null, unless a caller or Put replaces it.
			this.currency_items_gained = new Dictionary<string, long>();
		}
		/// <summary>
		/// Returns the field at the given schema position, boxed. For example, Get(19) returns
		/// item_iid as a boxed long, and Get(10) can return null when leige_id is unset. Any index
		/// outside 0–25 throws AvroRuntimeException.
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
			case 17: return this.tab_type;
			case 18: return this.item_defname;
			case 19: return this.item_iid;
			case 20: return this.count_of_item;
			case 21: return this.cost_curr_gold;
			case 22: return this.paid_curr_freegold;
			case 23: return this.paid_curr_paidgold;
			case 24: return this.get_and_use;
			case 25: return this.currency_items_gained;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a value at a schema position by casting fieldValue to the field's exact CLR type.
		/// Unboxing needs an exact type match, so Put(20, 3L) works, but Put(20, 3) with a boxed
		/// int throws InvalidCastException. A null for a value-type position throws
		/// NullReferenceException. Any index outside 0–25 throws AvroRuntimeException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			// String casts accept null, so a null here simply clears the field.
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
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			case 17: this.tab_type = (System.String)fieldValue; break;
			case 18: this.item_defname = (System.String)fieldValue; break;
			case 19: this.item_iid = (System.Int64)fieldValue; break;
			case 20: this.count_of_item = (System.Int64)fieldValue; break;
			case 21: this.cost_curr_gold = (System.Int64)fieldValue; break;
			case 22: this.paid_curr_freegold = (System.Int64)fieldValue; break;
			case 23: this.paid_curr_paidgold = (System.Int64)fieldValue; break;
			case 24: this.get_and_use = (System.Boolean)fieldValue; break;
			// The value must be this exact Dictionary type; any other map implementation handed in
			// by a reader fails the cast with InvalidCastException.
			case 25: this.currency_items_gained = (System.Collections.Generic.Dictionary<System.String, System.Int64>)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Builds a multi-line debug dump: the common fields from the shared helper come first,
		/// then one entry per purchase field, in schema order.
		/// </summary>
		public override String ToString()
		{
			var builder = new StringBuilder();

			// CommonDataToString receives this instance through its ICommonEventData side, so it
			// formats positions 0–16 without knowing the concrete event type.
			builder.Append(global::AnalyticEventUtils.CommonDataToString(this));
			// The format string ends in "\n" and AppendLine adds Environment.NewLine, so each
			// entry is followed by a blank line. For example, tab_type "gems" yields
			// "tab_type=[gems]\n" plus a newline.
			builder.AppendLine(string.Format("tab_type=[{0}]\n", tab_type));
			builder.AppendLine(string.Format("item_defname=[{0}]\n", item_defname));
			builder.AppendLine(string.Format("item_iid=[{0}]\n", item_iid));
			builder.AppendLine(string.Format("count_of_item=[{0}]\n", count_of_item));
			builder.AppendLine(string.Format("cost_curr_gold=[{0}]\n", cost_curr_gold));
			// The labels printed for the two paid-gold fields are paid_price_gold_free and
			// paid_price_gold_paid, not the property names, so text searches on the dump must use
			// these labels.
			builder.AppendLine(string.Format("paid_price_gold_free=[{0}]\n", paid_curr_freegold));
			builder.AppendLine(string.Format("paid_price_gold_paid=[{0}]\n", paid_curr_paidgold));
			// bool.ToString prints "True" or "False" with a capital letter.
			builder.AppendLine(string.Format("get_and_use=[{0}]\n", get_and_use.ToString()));
			// Stringify is called on the dictionary itself, so this line depends on
			// currency_items_gained still being non-null at print time.
			builder.AppendLine(string.Format("currency_items_gained=[{0}]\n", currency_items_gained.Stringify()));

			return builder.ToString();
		}
	}

	/// <summary>
	/// Record for a failed purchase tap on an offer. It carries the offer name, the optional
	/// transaction id, the offer end time, the store platform, the locale and currency, the
	/// optional local gross amount, an optional pairing id and the failure reason. There is no
	/// explicit constructor, so every field starts at its default: null strings, zero numbers,
	/// false and a null gross_local.
	/// </summary>
	public class BuyTapFailed : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// In this schema, transaction_id lists null first, but offerbuytap_pairing_id lists string
		/// first. In Avro binary encoding the union branch index is written with each value, so
		/// swapping the branch order changes the encoded bytes. Get/Put positions must track this
		/// fields array exactly.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"BuyTapFailed\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"offer_defname\",\"type\":\"string\"},{\"name\":\"transaction_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"offer_endtime\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"store_platform\",\"type\":\"string\"},{\"name\":\"locale\",\"type\":\"string\"},{\"name\":\"currency\",\"type\":\"string\"},{\"name\":\"gross_local\",\"type\":[\"null\",\"double\"]},{\"name\":\"offerbuytap_pairing_id\",\"type\":[\"string\",\"null\"]},{\"name\":\"fail_reason\",\"type\":\"string\"}]}");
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
		private string _offer_defname;
		private string _transaction_id;
		/// <summary>
		/// Holds the offer end time as a plain long, the same representation as client_timestamp,
		/// with no DateTime conversion in this class.
		/// </summary>
		private long _offer_endtime;
		private string _store_platform;
		private string _locale;
		private string _currency;
		/// <summary>
		/// Nullable to match the schema's null-or-double union; null means no local amount was
		/// recorded.
		/// </summary>
		private System.Nullable<double> _gross_local;
		private string _offerbuytap_pairing_id;
		private string _fail_reason;
		/// <summary>
		/// Returns BuyTapFailed's own static schema, independent of BuyStoreItem's.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return BuyTapFailed._SCHEMA;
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
		public System.Nullable<double> gross_local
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
		public string fail_reason
		{
			get
			{
				return this._fail_reason;
			}
			set
			{
				this._fail_reason = value;
			}
		}
		/// <summary>
		/// Position-to-field lookup for this schema. Positions 0–16 are the same common fields as
		/// in BuyStoreItem, and positions 17–25 are the offer fields. Get(23) boxes a double?, so
		/// it returns null when gross_local has no value and a boxed double otherwise. Any index
		/// outside 0–25 throws AvroRuntimeException.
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
			case 24: return this.offerbuytap_pairing_id;
			case 25: return this.fail_reason;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Same casting rules as BuyStoreItem.Put: value types must arrive boxed as their exact
		/// type, string positions accept null, and indexes outside 0–25 throw AvroRuntimeException.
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
			case 10: this.leige_id = (System.String)fieldValue; break;
			case 11: this.allegiance_id = (System.String)fieldValue; break;
			case 12: this.dedupe_index = (System.Int32)fieldValue; break;
			case 13: this.sop_name = (System.String)fieldValue; break;
			case 14: this.data_version = (System.String)fieldValue; break;
			case 15: this.build_version = (System.String)fieldValue; break;
			case 16: this.EventName = (System.String)fieldValue; break;
			case 17: this.offer_defname = (System.String)fieldValue; break;
			case 18: this.transaction_id = (System.String)fieldValue; break;
			// Needs a boxed long; a boxed DateTime or int here throws InvalidCastException.
			case 19: this.offer_endtime = (System.Int64)fieldValue; break;
			case 20: this.store_platform = (System.String)fieldValue; break;
			case 21: this.locale = (System.String)fieldValue; break;
			case 22: this.currency = (System.String)fieldValue; break;
			// Unboxing to double? accepts either null, which gives no value, or a boxed double, so
			// both branches of the schema union can be stored.
			case 23: this.gross_local = (System.Nullable<double>)fieldValue; break;
			case 24: this.offerbuytap_pairing_id = (System.String)fieldValue; break;
			case 25: this.fail_reason = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Prints the common fields, then the offer fields. The order differs from the schema:
		/// fail_reason comes before gross_local and offerbuytap_pairing_id.
		/// </summary>
		public override String ToString()
		{
			var builder = new StringBuilder();

			builder.Append(global::AnalyticEventUtils.CommonDataToString(this));

			builder.AppendLine(string.Format("offer_defname=[{0}]\n", offer_defname));
			builder.AppendLine(string.Format("transaction_id=[{0}]\n", transaction_id));
			builder.AppendLine(string.Format("offer_endtime=[{0}]\n", offer_endtime));
			builder.AppendLine(string.Format("store_platform=[{0}]\n", store_platform));
			builder.AppendLine(string.Format("locale=[{0}]\n", locale));
			builder.AppendLine(string.Format("currency=[{0}]\n", currency));
			builder.AppendLine(string.Format("fail_reason=[{0}]\n", fail_reason));
			// string.Format renders a null argument as empty text, so a missing amount prints as
			// "gross_local=[]"; the same applies to null strings such as transaction_id.
			builder.AppendLine(string.Format("gross_local=[{0}]\n", gross_local));
			builder.AppendLine(string.Format("offerbuytap_pairing_id=[{0}]\n", offerbuytap_pairing_id));

			return builder.ToString();
		}
	}
}
