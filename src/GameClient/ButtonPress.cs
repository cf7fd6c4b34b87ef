/*
 * Defines the button-press analytics event as an Avro specific record of 20 fields: the shared
 * player context followed by the button id, the current scene type and the button's destination.
 * The static schema sets the field order, and Get and Put read and write the properties by that
 * same position. ToString adds the three button fields to the common dump from AnalyticEventUtils.
 */
namespace GameClient {
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	/// <summary>
	/// Unlike BuildingConstructionStart, this class does not implement IAnalyticCost, so it carries
	/// no cost or paid fields.
	/// </summary>
	public class ButtonPress : ISpecificRecord, IAnalyticEvent, ICommonEventData {
		/// <summary>
		/// This is parsed once and shared by all instances. Its field order fixes the positions
		/// used by Get and Put. Only leige_id and allegiance_id are unions with null, and no field
		/// declares a default.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""ButtonPress"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""button_id"",""type"":""string""},{""name"":""current_scene_type"",""type"":""string""},{""name"":""button_destination"",""type"":""string""}]}");
		public virtual Schema Schema{
			get{
				return ButtonPress._SCHEMA;
			}
		}
		public string user_id { get; set; }
		public long client_timestamp { get; set; }
		public int keep_level { get; set; }
		public int lord_level { get; set; }
		public long player_power { get; set; }
		public int player_vip_level { get; set; }
		public bool vip_active { get; set; }
		public int loc_x { get; set; }
		public int loc_y { get; set; }
		public long loc_k { get; set; }
		public string leige_id { get; set; }
		public string allegiance_id { get; set; }
		public int dedupe_index { get; set; }
		public string sop_name { get; set; }
		public string data_version { get; set; }
		public string build_version { get; set; }
		public string EventName { get; set; }
		/// <summary>
		/// Positions 17 to 19 are the button-specific fields. They come after the 17 common fields,
		/// at positions 0 to 16.
		/// </summary>
		public string button_id { get; set; }
		public string current_scene_type { get; set; }
		public string button_destination { get; set; }
		/// <summary>
		/// Returns the value at a schema position, boxing the value types. For example, Get(6)
		/// returns vip_active as a boxed bool, and Get(19) returns button_destination.
		/// </summary>
		public virtual object Get(int fieldPos) {
			switch (fieldPos) {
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
			case 17: return this.button_id;
			case 18: return this.current_scene_type;
			case 19: return this.button_destination;
			// Positions outside 0 to 19 throw AvroRuntimeException with the bad index in the
			// message.
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Assigns by position with exact-type casts, so a mismatched boxed type throws
		/// InvalidCastException. A null passed for a value field, as in Put(1, null), throws when
		/// unboxed, while a null for a string field is stored as is.
		/// </summary>
		public virtual void Put(int fieldPos, object fieldValue) {
			switch (fieldPos) {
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
			case 17: this.button_id = (System.String)fieldValue; break;
			case 18: this.current_scene_type = (System.String)fieldValue; break;
			case 19: this.button_destination = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Produces one bracketed line per field: the common block first, then the three button
		/// fields in schema order.
		/// </summary>
		public override string ToString() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// The common fields are formatted by the shared helper, which reaches them through the
			// ICommonEventData interface.
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("button_id=[{0}]\n", button_id);
			sb.AppendFormat("current_scene_type=[{0}]\n", current_scene_type);
			sb.AppendFormat("button_destination=[{0}]\n", button_destination);
			return sb.ToString();
		}
	}
}
