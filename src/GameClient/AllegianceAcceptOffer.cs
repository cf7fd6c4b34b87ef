/*
 * Defines one analytics event record that the Avro library can serialize, pairing a parsed schema
 * with twenty typed properties. Avro's specific writer and reader reach those properties through
 * Get and Put, whose position numbers follow the order of the fields in the schema string.
 * ToString renders the shared common fields through AnalyticEventUtils.CommonDataToString and then
 * the three fields specific to this event. The class only stores values. Of the string fields,
 * only allegiance_id and leige_id have a null branch in the schema.
 */
using System.Text;
using Avro;
using Avro.Specific;
using Newtonsoft.Json.Linq;

namespace GameClient
{
	public class AllegianceAcceptOffer : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once when the type initializes and shared by all instances; a parse failure would
		/// surface as a TypeInitializationException on first use of the class. Positions 0 to 19
		/// are the order of the fields array, so adding or reordering a field means renumbering
		/// both switches below.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""AllegianceAcceptOffer"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""vassal_id"",""type"":""string""},{""name"":""liege_id"",""type"":""string""},{""name"":""offer_type"",""type"":""string""}]}");
		private string _user_id;
		/// <summary>
		/// The schema annotates this field as timestamp-millis, that is, milliseconds since the
		/// Unix epoch.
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
		/// Backs leige_id at position 10, whose schema type is a null-or-string union. It is
		/// separate from liege_id at position 18, which is a plain string.
		/// </summary>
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
		/// <summary>
		/// Returns the static schema rather than a per-instance copy, so every record reports the
		/// same object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return AllegianceAcceptOffer._SCHEMA;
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
		/// Value-typed fields come back boxed; for example, position 1 yields a boxed long. Any
		/// position outside 0 to 19 throws AvroRuntimeException naming the bad index.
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
				return this.vassal_id;
			case 18:
				return this.liege_id;
			case 19:
				return this.offer_type;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Each case unboxes or casts to the exact property type. A boxed int passed for position
		/// 1, 4 or 9 throws InvalidCastException because unboxing must match the stored type, and
		/// null for any int, long or bool position throws NullReferenceException. String positions
		/// accept null.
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
				this.vassal_id = (string)fieldValue;
				break;
			case 18:
				this.liege_id = (string)fieldValue;
				break;
			case 19:
				this.offer_type = (string)fieldValue;
				break;
			default:
				// Unknown positions throw rather than being ignored, so a reader whose schema has
				// more fields than this switch fails on the first extra field.
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Common fields come first from the shared helper. Each event-field string already ends in
		/// a newline and AppendLine adds another, so every field is followed by an empty line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(AnalyticEventUtils.CommonDataToString(this));
			stringBuilder.AppendLine(string.Format("vassal_id=[{0}]\n", this.vassal_id));
			stringBuilder.AppendLine(string.Format("liege_id=[{0}]\n", this.liege_id));
			stringBuilder.AppendLine(string.Format("offer_type=[{0}]\n", this.offer_type));
			return stringBuilder.ToString();
		}
	}
}
