/*
 * Defines three analytics event records, one per class, that the Avro library can serialize by
 * field position. Each class holds seventeen shared fields (user, timestamp, player level and
 * location, and version data) followed by its own event fields. Each class also carries a schema
 * parsed once from JSON. Avro readers and writers walk that schema's fields in order and call Get
 * or Put with each field's index, so each switch must list its fields in exactly the schema's
 * order. ToString prepends the shared fields' text from AnalyticEventUtils and then appends the
 * event-specific values.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Text;
using Avro;
using Avro.Specific;
using Avro.Generic;

namespace GameClient{
	/// <summary>
	/// Avro record for a speed-up event: the shared fields at positions 0 to 16, then eight
	/// speed-up fields at positions 17 to 24, twenty-five in all.
	/// </summary>
	public class SpeedUpUsed : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Backing fields for the shared data, in the same order as positions 0 to 16 of the
		/// schema; the other two classes repeat this block unchanged.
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
		/// <summary>
		/// One of only two string fields whose schema type is a union of null and string, so null
		/// is an expected value here and for allegiance_id; every other string field is declared as
		/// a plain string.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		/// <summary>
		/// Event-specific fields, matching schema positions 17 to 24 in declaration order.
		/// </summary>
		private long _speedup_target_iid;
		private string _speedup_target_defname;
		private string _speedup_item_defname;
		private string _speedup_type;
		private long _quantity_used;
		private long _target_start_time;
		private long _new_finish_time;
		private long _net_time_accelerated;
		/// <summary>
		/// Leaves every field at its default: strings null, numbers zero and vip_active false. A
		/// caller must set each field before writing the record, because a plain-string field left
		/// null does not fit its schema type.
		/// </summary>
		public SpeedUpUsed() {}
		/// <summary>
		/// Parsed once, when the type is initialized, and shared by all instances. Malformed JSON
		/// here would surface as a TypeInitializationException on first use of the class. The
		/// timestamp fields carry logicalType beside type at field level, so the record still
		/// stores and returns them as plain long values.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"SpeedUpUsed\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"speedup_target_iid\",\"type\":\"long\"},{\"name\":\"speedup_target_defname\",\"type\":\"string\"},{\"name\":\"speedup_item_defname\",\"type\":\"string\"},{\"name\":\"speedup_type\",\"type\":\"string\"},{\"name\":\"quantity_used\",\"type\":\"long\"},{\"name\":\"target_start_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"new_finish_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"net_time_accelerated\",\"type\":\"long\"}]}");
		/// <summary>
		/// Returns the shared static schema, which Avro uses to drive Get and Put by index for this
		/// record.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return SpeedUpUsed._SCHEMA;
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
		/// <summary>
		/// Milliseconds stored as a raw long; no conversion to or from DateTime happens in this
		/// class.
		/// </summary>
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
		public long speedup_target_iid
		{
			get
			{
				return this._speedup_target_iid;
			}
			set
			{
				this._speedup_target_iid = value;
			}
		}
		public string speedup_target_defname
		{
			get
			{
				return this._speedup_target_defname;
			}
			set
			{
				this._speedup_target_defname = value;
			}
		}
		public string speedup_item_defname
		{
			get
			{
				return this._speedup_item_defname;
			}
			set
			{
				this._speedup_item_defname = value;
			}
		}
		public string speedup_type
		{
			get
			{
				return this._speedup_type;
			}
			set
			{
				this._speedup_type = value;
			}
		}
		public long quantity_used
		{
			get
			{
				return this._quantity_used;
			}
			set
			{
				this._quantity_used = value;
			}
		}
		public long target_start_time
		{
			get
			{
				return this._target_start_time;
			}
			set
			{
				this._target_start_time = value;
			}
		}
		public long new_finish_time
		{
			get
			{
				return this._new_finish_time;
			}
			set
			{
				this._new_finish_time = value;
			}
		}
		public long net_time_accelerated
		{
			get
			{
				return this._net_time_accelerated;
			}
			set
			{
				this._net_time_accelerated = value;
			}
		}
		/// <summary>
		/// Maps a schema field index to the current property value, boxing value types; the case
		/// order must match the field order in _SCHEMA, or a writer would emit values under the
		/// wrong field names.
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
				case 17: return this.speedup_target_iid;
				case 18: return this.speedup_target_defname;
				case 19: return this.speedup_item_defname;
				case 20: return this.speedup_type;
				case 21: return this.quantity_used;
				case 22: return this.target_start_time;
				case 23: return this.new_finish_time;
				case 24: return this.net_time_accelerated;
				// Any index outside 0 to 24 throws, for example Get(25) gives the message "Bad
				// index 25 in Get()".
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Sets a property from an Avro-decoded value by schema index. Each cast is an unboxing or
		/// reference cast, so the boxed value must be exactly the expected type; a boxed int passed
		/// for a long field throws InvalidCastException.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				// A cast to string accepts null, which is how the two union fields receive a
				// decoded null.
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1:
					{
						// Unboxes to Int64, so the reader must supply a long here even though the
						// value is a millisecond timestamp.
						this.client_timestamp = (System.Int64)fieldValue;
						break;
					}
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
				case 17: this.speedup_target_iid = (System.Int64)fieldValue; break;
				case 18: this.speedup_target_defname = (System.String)fieldValue; break;
				case 19: this.speedup_item_defname = (System.String)fieldValue; break;
				case 20: this.speedup_type = (System.String)fieldValue; break;
				case 21: this.quantity_used = (System.Int64)fieldValue; break;
				case 22:
					{
						this.target_start_time = (System.Int64)fieldValue;
						break;
					}
				case 23:
					{
						this.new_finish_time = (System.Int64)fieldValue;
						break;
					}
				case 24: this.net_time_accelerated = (System.Int64)fieldValue; break;
				// Indices past the last field throw in the same way as Get, with "in Put()" in the
				// message.
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Builds a debug string: the text from CommonDataToString for the shared fields, then one
		/// entry per speed-up field in schema order.
		/// </summary>
		public override string ToString()
		{
			StringBuilder toReturn = new StringBuilder();
			// Passes this record to the shared helper, so the seventeen shared fields are
			// formatted in one place for all three event types.
			toReturn.Append(global::AnalyticEventUtils.CommonDataToString(this));
			// Each format string ends in a newline and AppendLine adds another, so every entry is
			// followed by a blank line. For example, quantity_used 5 yields "quantity_used=[5]"
			// and two line breaks.
			toReturn.AppendLine(string.Format("speedup_target_iid =[{0}]\n", this.speedup_target_iid));
			toReturn.AppendLine(string.Format("speedup_target_defname=[{0}]\n", this.speedup_target_defname));
			toReturn.AppendLine(string.Format("speedup_item_defname=[{0}]\n", this.speedup_item_defname));
			toReturn.AppendLine(string.Format("speedup_type=[{0}]\n", this.speedup_type));
			toReturn.AppendLine(string.Format("quantity_used=[{0}]\n", this.quantity_used));
			toReturn.AppendLine(string.Format("target_start_time=[{0}]\n", this.target_start_time));
			toReturn.AppendLine(string.Format("new_finish_time=[{0}]\n", this.new_finish_time));
			toReturn.AppendLine(string.Format("net_time_accelerated=[{0}]\n", this.net_time_accelerated));
			return toReturn.ToString();
		}
	}
	/// <summary>
	/// Avro record for a material synthesis event: the same seventeen shared fields at positions 0
	/// to 16, plus material_name at 17 and material_rarity at 18, nineteen fields in all.
	/// </summary>
	public class SynthesizeMaterial : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Shared fields, identical in name, type and order to those in the other two records.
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
		/// <summary>
		/// Event-specific fields at schema positions 17 and 18; material_name is a plain string in
		/// the schema, so it should not be null when written.
		/// </summary>
		private string _material_name;
		private int _material_rarity;
		/// <summary>
		/// All fields start at their defaults: null strings, zero numbers and false for vip_active.
		/// </summary>
		public SynthesizeMaterial() {}
		/// <summary>
		/// Schema for this record, parsed once per type. Its first seventeen fields repeat those in
		/// the other schemas, so a change to the shared fields has to be made in every schema and
		/// switch.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"SynthesizeMaterial\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"material_name\",\"type\":\"string\"},{\"name\":\"material_rarity\",\"type\":\"int\"}]}");
		/// <summary>
		/// Returns this type's static schema, which drives positional access through Get and Put.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return SynthesizeMaterial._SCHEMA;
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
		public string material_name
		{
			get
			{
				return this._material_name;
			}
			set
			{
				this._material_name = value;
			}
		}
		public int material_rarity
		{
			get
			{
				return this._material_rarity;
			}
			set
			{
				this._material_rarity = value;
			}
		}
		/// <summary>
		/// Returns the value at a schema index; positions 17 and 18 are the two material fields,
		/// and any other index past 16 throws.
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
				case 17: return this.material_name;
				case 18: return this.material_rarity;
				// Valid indices here run only from 0 to 18, so a position that is valid for the
				// other records, such as 19, throws for this one.
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Assigns a decoded value by schema index, using the same exact-type unboxing as the other
		/// records; material_rarity must arrive as a boxed int.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1:
					{
						this.client_timestamp = (System.Int64)fieldValue;
						break;
					}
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
				case 17: this.material_name = (System.String)fieldValue; break;
				// Unboxes to Int32 to match the schema's int type for rarity.
				case 18: this.material_rarity = (System.Int32)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Debug text: the shared helper's output, then the two material fields, each followed by a
		/// blank line as in SpeedUpUsed.
		/// </summary>
		public override string ToString()
		{
			StringBuilder toReturn = new StringBuilder();
			toReturn.Append(global::AnalyticEventUtils.CommonDataToString(this));
			// The label has a space before "=[", unlike material_rarity, so text parsed from this
			// output must allow for both spellings.
			toReturn.AppendLine(string.Format("material_name =[{0}]\n", this.material_name));
			toReturn.AppendLine(string.Format("material_rarity=[{0}]\n", this.material_rarity));
			return toReturn.ToString();
		}
	}
	/// <summary>
	/// Avro record for a cancelled timer: the shared fields at 0 to 16, then canceled_iid,
	/// canceled_defname, canceled_type, remaining_seconds and refunded_multiplier at 17 to 21,
	/// twenty-two fields in all.
	/// </summary>
	public class TimerCanceled : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Shared fields in schema order, positions 0 to 16.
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
		/// <summary>
		/// Unlike speedup_target_iid in SpeedUpUsed, which is a long, this id is held as a string,
		/// matching the schema's string type.
		/// </summary>
		private string _canceled_iid;
		private string _canceled_defname;
		/// <summary>
		/// Typed with the CanceledType enum, whose schema symbols are building and healing; a
		/// new-instance default is the enum's zero value.
		/// </summary>
		private CanceledType _canceled_type;
		private int _remaining_seconds;
		/// <summary>
		/// Single-precision float to match the schema's float type; a boxed double would not unbox
		/// into it in Put.
		/// </summary>
		private float _refunded_multiplier;
		/// <summary>
		/// Leaves all fields at their defaults, including canceled_type at its zero value.
		/// </summary>
		public TimerCanceled() {}
		/// <summary>
		/// Parsed once per type. The canceled_type field declares the nested CanceledType enum
		/// inline, so the symbol order listed here is the order the schema defines for that enum.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"TimerCanceled\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"canceled_iid\",\"type\":\"string\"},{\"name\":\"canceled_defname\",\"type\":\"string\"},{\"name\":\"canceled_type\",\"type\":{\"type\":\"enum\",\"name\":\"CanceledType\",\"namespace\":\"GameClient\",\"symbols\":[\"building\",\"healing\"]}},{\"name\":\"remaining_seconds\",\"type\":\"int\"},{\"name\":\"refunded_multiplier\",\"type\":\"float\"}]}");
		/// <summary>
		/// Returns the static schema shared by every TimerCanceled instance.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return TimerCanceled._SCHEMA;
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
		public string canceled_iid
		{
			get
			{
				return this._canceled_iid;
			}
			set
			{
				this._canceled_iid = value;
			}
		}
		public string canceled_defname
		{
			get
			{
				return this._canceled_defname;
			}
			set
			{
				this._canceled_defname = value;
			}
		}
		public CanceledType canceled_type
		{
			get
			{
				return this._canceled_type;
			}
			set
			{
				this._canceled_type = value;
			}
		}
		public int remaining_seconds
		{
			get
			{
				return this._remaining_seconds;
			}
			set
			{
				this._remaining_seconds = value;
			}
		}
		public float refunded_multiplier
		{
			get
			{
				return this._refunded_multiplier;
			}
			set
			{
				this._refunded_multiplier = value;
			}
		}
		/// <summary>
		/// Returns a field by schema index; position 19 yields the enum value boxed as
		/// CanceledType, and 21 yields a boxed float.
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
				case 17: return this.canceled_iid;
				case 18: return this.canceled_defname;
				// The value returned here is the C# enum, not its symbol text.
				case 19: return this.canceled_type;
				case 20: return this.remaining_seconds;
				case 21: return this.refunded_multiplier;
				// Only indices 0 to 21 are valid for this record; anything else throws.
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Stores a decoded value by index. Each cast needs the exact runtime type, so position 19
		/// needs a CanceledType and position 21 a float.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
				case 0: this.user_id = (System.String)fieldValue; break;
				case 1:
					{
						this.client_timestamp = (System.Int64)fieldValue;
						break;
					}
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
				case 17: this.canceled_iid = (System.String)fieldValue; break;
				case 18: this.canceled_defname = (System.String)fieldValue; break;
				// Casts straight to CanceledType; a boxed value of another type at this position
				// throws InvalidCastException.
				case 19: this.canceled_type = (CanceledType)fieldValue; break;
				case 20: this.remaining_seconds = (System.Int32)fieldValue; break;
				// Unboxes to System.Single, matching the schema's float; for example, a boxed 0.5f
				// is stored as 0.5.
				case 21: this.refunded_multiplier = (System.Single)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}
		/// <summary>
		/// Debug text: the shared helper's output, then the five timer fields in schema order.
		/// </summary>
		public override string ToString()
		{
			StringBuilder toReturn = new StringBuilder();
			toReturn.Append(global::AnalyticEventUtils.CommonDataToString(this));
			// AppendFormat adds only the single trailing newline, so entries here are not followed
			// by the extra blank line that the other two records produce.
			toReturn.AppendFormat("canceled_iid=[{0}]\n", this.canceled_iid);
			toReturn.AppendFormat("canceled_defname=[{0}]\n", this.canceled_defname);
			// The enum is formatted by its C# name, for example "canceled_type=[building]" if the
			// member is named after the schema symbol.
			toReturn.AppendFormat("canceled_type=[{0}]\n", this.canceled_type);
			toReturn.AppendFormat("remaining_seconds=[{0}]\n", this.remaining_seconds);
			// The float is formatted with the current culture, so the decimal separator in this
			// debug text can vary by locale.
			toReturn.AppendFormat("refunded_multiplier=[{0}]\n", this.refunded_multiplier);
			return toReturn.ToString();
		}
	}
}
