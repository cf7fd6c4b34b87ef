/*
 * Holds one avatar-change analytics event as a flat record of 24 fields for the Avro specific API.
 * The static schema fixes the field order, and Get and Put translate each position from 0 to 23 to
 * a property, so Avro readers fill an instance through Put and writers read it back through Get.
 * The first 17 positions carry the same fields and types as the other event class here. The rest
 * describe the old and new avatar and the items and gold involved, with the two item collections
 * held as string-to-int dictionaries to match the schema's map types. ToString prints the shared
 * part through AnalyticEventUtils and then these event fields.
 */
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;
using Avro.File;
using Avro.Generic;

namespace GameClient
{
	public class AvatarChanged : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once on first use and shared by all instances. cost_items and paid_items are
		/// declared as Avro maps with int values, which is why their properties are
		/// Dictionary&lt;string, int&gt;. Get and Put rely on the position order in this JSON, so
		/// any field change here must be mirrored in both switches.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""AvatarChanged"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""old_avatar"",""type"":""string""},{""name"":""new_avatar"",""type"":""string""},{""name"":""get_and_use"",""type"":""boolean""},{""name"":""cost_items"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""paid_items"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""cost_curr_gold"",""type"":""int""},{""name"":""paid_curr_gold"",""type"":""int""}]}");
		public virtual Schema Schema
		{
			get
			{
				return AvatarChanged._SCHEMA;
			}
		}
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
		private string _old_avatar;
		private string _new_avatar;
		private bool _get_and_use;
		/// <summary>
		/// The class never creates this dictionary or paid_items; both stay null until set through
		/// the property or through Put. ToString iterates both, so they must be assigned before it
		/// is called.
		/// </summary>
		private Dictionary<string, int> _cost_items;
		private Dictionary<string, int> _paid_items;
		private int _cost_curr_gold;
		private int _paid_curr_gold;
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
		public string old_avatar
		{
			get
			{
				return this._old_avatar;
			}
			set
			{
				this._old_avatar = value;
			}
		}
		public string new_avatar
		{
			get
			{
				return this._new_avatar;
			}
			set
			{
				this._new_avatar = value;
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
		/// <summary>
		/// The getter returns the stored dictionary itself. Changes made through the returned
		/// reference therefore show up in this record, in later Get(20) results and in ToString.
		/// </summary>
		public Dictionary<string, int> cost_items
		{
			get
			{
				return this._cost_items;
			}
			set
			{
				this._cost_items = value;
			}
		}
		public Dictionary<string, int> paid_items
		{
			get
			{
				return this._paid_items;
			}
			set
			{
				this._paid_items = value;
			}
		}
		public int cost_curr_gold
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
		public int paid_curr_gold
		{
			get
			{
				return this._paid_curr_gold;
			}
			set
			{
				this._paid_curr_gold = value;
			}
		}
		/// <summary>
		/// Returns the property at Avro position fieldPos as object, boxing the int, long and bool
		/// fields. Positions 20 and 21 return the dictionary references themselves. Any position
		/// outside 0 to 23, for example 24, throws AvroRuntimeException with "Bad index 24 in
		/// Get()".
		/// </summary>
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0:
				return this.user_id;
			case 1:
				return this.client_timestamp;
			case 2:
				return this.keep_level;
			case 3:
				return this.lord_level;
			case 4:
				return this.player_power;
			case 5:
				return this.player_vip_level;
			case 6:
				return this.vip_active;
			case 7:
				return this.loc_x;
			case 8:
				return this.loc_y;
			case 9:
				return this.loc_k;
			case 10:
				return this.leige_id;
			case 11:
				return this.allegiance_id;
			case 12:
				return this.dedupe_index;
			case 13:
				return this.sop_name;
			case 14:
				return this.data_version;
			case 15:
				return this.build_version;
			case 16:
				return this.EventName;
			case 17:
				return this.old_avatar;
			case 18:
				return this.new_avatar;
			case 19:
				return this.get_and_use;
			case 20:
				return this.cost_items;
			case 21:
				return this.paid_items;
			case 22:
				return this.cost_curr_gold;
			case 23:
				return this.paid_curr_gold;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Assigns by direct cast, so the value must already have the schema's CLR type. An int
		/// position needs a boxed int, positions 1, 4 and 9 need a boxed long, and 20 or 21 need a
		/// Dictionary&lt;string, int&gt; or null. Anything else throws InvalidCastException, and
		/// null into a value-type position throws NullReferenceException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0:
				this.user_id = (string)fieldValue;
				break;
			case 1:
				this.client_timestamp = (long)fieldValue;
				break;
			case 2:
				this.keep_level = (int)fieldValue;
				break;
			case 3:
				this.lord_level = (int)fieldValue;
				break;
			case 4:
				this.player_power = (long)fieldValue;
				break;
			case 5:
				this.player_vip_level = (int)fieldValue;
				break;
			case 6:
				this.vip_active = (bool)fieldValue;
				break;
			case 7:
				this.loc_x = (int)fieldValue;
				break;
			case 8:
				this.loc_y = (int)fieldValue;
				break;
			case 9:
				this.loc_k = (long)fieldValue;
				break;
			case 10:
				this.leige_id = (string)fieldValue;
				break;
			case 11:
				this.allegiance_id = (string)fieldValue;
				break;
			case 12:
				this.dedupe_index = (int)fieldValue;
				break;
			case 13:
				this.sop_name = (string)fieldValue;
				break;
			case 14:
				this.data_version = (string)fieldValue;
				break;
			case 15:
				this.build_version = (string)fieldValue;
				break;
			case 16:
				this.EventName = (string)fieldValue;
				break;
			case 17:
				this.old_avatar = (string)fieldValue;
				break;
			case 18:
				this.new_avatar = (string)fieldValue;
				break;
			case 19:
				this.get_and_use = (bool)fieldValue;
				break;
			case 20:
				// The cast keeps the caller's dictionary instance, so the record and whoever
				// passed it share one object from here on.
				this.cost_items = (Dictionary<string, int>)fieldValue;
				break;
			case 21:
				this.paid_items = (Dictionary<string, int>)fieldValue;
				break;
			case 22:
				this.cost_curr_gold = (int)fieldValue;
				break;
			case 23:
				this.paid_curr_gold = (int)fieldValue;
				break;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Prints the shared fields via AnalyticEventUtils.CommonDataToString, then each event
		/// field. Each map entry gets its own line, so an empty map adds no lines, while a
		/// cost_items holding one key with value 3 adds one line ending in =&gt;[3]. Entries appear
		/// in the dictionary's enumeration order, which Dictionary does not guarantee.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(AnalyticEventUtils.CommonDataToString(this));
			stringBuilder.AppendLine(string.Format("old_avatar =[{0}]\n", this.old_avatar));
			stringBuilder.AppendLine(string.Format("new_avatar =[{0}]\n", this.new_avatar));
			stringBuilder.AppendLine(string.Format("get_and_use =[{0}]\n", this.get_and_use));
			// Throws NullReferenceException if cost_items is null; the paid_items loop below
			// behaves the same way for a null paid_items.
			foreach (KeyValuePair<string, int> costItem in this.cost_items)
			{
				stringBuilder.AppendLine(string.Format("cost_items =[{0}]=>[{1}]\n", costItem.Key, costItem.Value));
			}
			foreach (KeyValuePair<string, int> paidItem in this.paid_items)
			{
				stringBuilder.AppendLine(string.Format("paid_items =[{0}]=>[{1}]\n", paidItem.Key, paidItem.Value));
			}
			// Gold amounts are plain ints and print with the current culture's integer formatting,
			// so a cost of 250 shows as cost_curr_gold =[250].
			stringBuilder.AppendLine(string.Format("cost_curr_gold =[{0}]\n", this.cost_curr_gold));
			stringBuilder.AppendLine(string.Format("paid_curr_gold =[{0}]\n", this.paid_curr_gold));
			return stringBuilder.ToString();
		}
	}
}
