/*
 * Defines the building-construction-start analytics event as an Avro specific record of 42 fields,
 * combining the shared player context, the building and builder details, and the cost and payment
 * amounts. The static schema fixes the field order. Get and Put read and write the same properties
 * by that position: Avro serialization reads fields through Get, and deserialization fills a new
 * instance through Put. ToString builds a readable dump from two AnalyticEventUtils helpers with
 * the building fields in between.
 */
namespace GameClient {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Avro;
	using Avro.Specific;
	using GameShared;
	
	/// <summary>
	/// The class is a record for the Avro specific API and also implements the analytic event, cost
	/// and common-data interfaces, so the shared helpers can take it through those interfaces.
	/// </summary>
	public class BuildingConstructionStart : ISpecificRecord, IAnalyticEvent, IAnalyticCost, ICommonEventData {
		/// <summary>
		/// The schema is parsed once, when the type initializes, and then shared by every instance.
		/// The order of its fields is the contract for the positions in Get and Put, so adding,
		/// removing or reordering a field here means renumbering both switches to match. Only the
		/// fields declared as unions with null may hold null, and bag_type is the only field with a
		/// default for schema resolution.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""BuildingConstructionStart"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""building_iid"",""type"":""string""},{""name"":""building_defname"",""type"":""string""},{""name"":""building_level"",""type"":""int""},{""name"":""building_slot"",""type"":""int""},{""name"":""building_type_count"",""type"":""int""},{""name"":""bag_type"",""type"":""string"",""default"":""""},{""name"":""building_start_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""building_finish_time"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""builder_iid"",""type"":[""null"",""string""]},{""name"":""builder_defname"",""type"":[""null"",""string""]},{""name"":""seconds_rushed"",""type"":[""null"",""int""]},{""name"":""building_boosts"",""type"":{""type"":""map"",""values"":""float""}},{""name"":""cost_curr_food"",""type"":""int""},{""name"":""cost_curr_wood"",""type"":""int""},{""name"":""cost_curr_stone"",""type"":""int""},{""name"":""cost_curr_iron"",""type"":""int""},{""name"":""cost_curr_gold"",""type"":""int""},{""name"":""cost_item"",""type"":{""type"":""map"",""values"":""int""}},{""name"":""paid_curr_food"",""type"":""int""},{""name"":""paid_curr_wood"",""type"":""int""},{""name"":""paid_curr_stone"",""type"":""int""},{""name"":""paid_curr_iron"",""type"":""int""},{""name"":""paid_curr_freegold"",""type"":""int""},{""name"":""paid_curr_paidgold"",""type"":""int""},{""name"":""paid_item"",""type"":{""type"":""map"",""values"":""int""}}]}");
		/// <summary>
		/// The property is virtual, but it returns the shared static schema rather than a
		/// per-instance copy.
		/// </summary>
		public virtual Schema Schema{
			get{
				return BuildingConstructionStart._SCHEMA;
			}
		}
		/// <summary>
		/// Positions 0 to 16 hold the common player and session data, in the same order and with
		/// the same types that ButtonPress uses, so code that reads the first 17 positions works
		/// for both events.
		/// </summary>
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
		/// <summary>
		/// This property and allegiance_id are unions with null in the schema, so null is a valid
		/// value for them.
		/// </summary>
		public string leige_id { get; set; }
		public string allegiance_id { get; set; }
		public int dedupe_index { get; set; }
		public string sop_name { get; set; }
		public string data_version { get; set; }
		public string build_version { get; set; }
		public string EventName { get; set; }
		public string building_iid { get; set; }
		public string building_defname { get; set; }
		public int building_level { get; set; }
		public int building_slot { get; set; }
		public int building_type_count { get; set; }
		public string bag_type { get; set; }
		/// <summary>
		/// The start and finish times are stored as plain long values. No date conversion happens
		/// in this class.
		/// </summary>
		public long building_start_time { get; set; }
		public long building_finish_time { get; set; }
		public string builder_iid { get; set; }
		public string builder_defname { get; set; }
		/// <summary>
		/// This is the only value-typed field that is nullable, which matches its union of null and
		/// int in the schema.
		/// </summary>
		public System.Nullable<int> seconds_rushed { get; set; }
		/// <summary>
		/// The boost map uses string keys because Avro maps always have string keys, with float
		/// values per the schema.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, float> building_boosts { get; set; }
		/// <summary>
		/// Positions 29 to 34 are the listed cost: four resources, one gold amount and a map of
		/// item counts.
		/// </summary>
		public int cost_curr_food { get; set; }
		public int cost_curr_wood { get; set; }
		public int cost_curr_stone { get; set; }
		public int cost_curr_iron { get; set; }
		public int cost_curr_gold { get; set; }
		public System.Collections.Generic.Dictionary<string, int> cost_item { get; set; }
		/// <summary>
		/// Positions 35 to 41 are what was actually paid. Gold is split here into freegold and
		/// paidgold, while the cost side uses a single cost_curr_gold.
		/// </summary>
		public int paid_curr_food { get; set; }
		public int paid_curr_wood { get; set; }
		public int paid_curr_stone { get; set; }
		public int paid_curr_iron { get; set; }
		public int paid_curr_freegold { get; set; }
		public int paid_curr_paidgold { get; set; }
		public System.Collections.Generic.Dictionary<string, int> paid_item { get; set; }
		/// <summary>
		/// Returns the field at a schema position, with value types boxed. For example, Get(19)
		/// returns building_level as a boxed int, and Get(27) may return null when no rush was
		/// recorded.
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
			case 17: return this.building_iid;
			case 18: return this.building_defname;
			case 19: return this.building_level;
			case 20: return this.building_slot;
			case 21: return this.building_type_count;
			case 22: return this.bag_type;
			case 23: return this.building_start_time;
			case 24: return this.building_finish_time;
			case 25: return this.builder_iid;
			case 26: return this.builder_defname;
			case 27: return this.seconds_rushed;
			case 28: return this.building_boosts;
			case 29: return this.cost_curr_food;
			case 30: return this.cost_curr_wood;
			case 31: return this.cost_curr_stone;
			case 32: return this.cost_curr_iron;
			case 33: return this.cost_curr_gold;
			case 34: return this.cost_item;
			case 35: return this.paid_curr_food;
			case 36: return this.paid_curr_wood;
			case 37: return this.paid_curr_stone;
			case 38: return this.paid_curr_iron;
			case 39: return this.paid_curr_freegold;
			case 40: return this.paid_curr_paidgold;
			case 41: return this.paid_item;
			// Any position outside 0 to 41 throws, for example Get(42).
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		/// <summary>
		/// Sets the field at a schema position by casting the boxed value to the property's exact
		/// type. A boxed value of another type, such as a long for an int field, throws
		/// InvalidCastException. Passing null for a non-nullable value field, such as Put(2, null),
		/// throws NullReferenceException while unboxing.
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
			case 17: this.building_iid = (System.String)fieldValue; break;
			case 18: this.building_defname = (System.String)fieldValue; break;
			case 19: this.building_level = (System.Int32)fieldValue; break;
			case 20: this.building_slot = (System.Int32)fieldValue; break;
			case 21: this.building_type_count = (System.Int32)fieldValue; break;
			case 22: this.bag_type = (System.String)fieldValue; break;
			case 23: this.building_start_time = (System.Int64)fieldValue; break;
			case 24: this.building_finish_time = (System.Int64)fieldValue; break;
			case 25: this.builder_iid = (System.String)fieldValue; break;
			case 26: this.builder_defname = (System.String)fieldValue; break;
			// Casting to the nullable type lets a null from the union pass through, so Put(27,
			// null) clears seconds_rushed.
			case 27: this.seconds_rushed = (System.Nullable<int>)fieldValue; break;
			// This and the other map casts only succeed when the incoming object is exactly this
			// generic Dictionary type.
			case 28: this.building_boosts = (System.Collections.Generic.Dictionary<string, float>)fieldValue; break;
			case 29: this.cost_curr_food = (System.Int32)fieldValue; break;
			case 30: this.cost_curr_wood = (System.Int32)fieldValue; break;
			case 31: this.cost_curr_stone = (System.Int32)fieldValue; break;
			case 32: this.cost_curr_iron = (System.Int32)fieldValue; break;
			case 33: this.cost_curr_gold = (System.Int32)fieldValue; break;
			case 34: this.cost_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
			case 35: this.paid_curr_food = (System.Int32)fieldValue; break;
			case 36: this.paid_curr_wood = (System.Int32)fieldValue; break;
			case 37: this.paid_curr_stone = (System.Int32)fieldValue; break;
			case 38: this.paid_curr_iron = (System.Int32)fieldValue; break;
			case 39: this.paid_curr_freegold = (System.Int32)fieldValue; break;
			case 40: this.paid_curr_paidgold = (System.Int32)fieldValue; break;
			case 41: this.paid_item = (System.Collections.Generic.Dictionary<string, int>)fieldValue; break;
			// An unknown position, for example Put(45, x), throws with the message "Bad index 45
			// in Put()".
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Writes one "name=[value]" line per field. It starts with the common block from
		/// AnalyticEventUtils, then the building-specific fields in schema order, then the cost and
		/// paid block from the same helper.
		/// </summary>
		public override string ToString() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(AnalyticEventUtils.CommonDataToString(this));
			sb.AppendFormat("building_iid=[{0}]\n", building_iid);
			sb.AppendFormat("building_defname=[{0}]\n", building_defname);
			sb.AppendFormat("building_level=[{0}]\n", building_level);
			sb.AppendFormat("building_slot=[{0}]\n", building_slot);
			sb.AppendFormat("building_type_count=[{0}]\n", building_type_count);
			sb.AppendFormat("bag_type=[{0}]\n", bag_type);
			sb.AppendFormat("building_start_time=[{0}]\n", building_start_time);
			sb.AppendFormat("building_finish_time=[{0}]\n", building_finish_time);
			sb.AppendFormat("builder_iid=[{0}]\n", builder_iid);
			sb.AppendFormat("builder_defname=[{0}]\n", builder_defname);
			sb.AppendFormat("seconds_rushed=[{0}]\n", seconds_rushed);
			// The boost map is passed through Stringify rather than printed directly, so the
			// output shows its contents instead of the dictionary's type name.
			sb.AppendFormat("building_boosts=[{0}]\n", building_boosts.Stringify());
			// The cost helper can take this record because the class implements IAnalyticCost.
			sb.Append(AnalyticEventUtils.CommonCostDataToString(this));
			return sb.ToString();
		}
	}
}
