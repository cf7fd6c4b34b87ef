/*
 * Holds one "stamina item used" analytics record: common player data followed by the item and
 * stamina fields. Avro serialization reads and writes the fields by position through Get and Put,
 * whose case numbers follow the field order of the schema string, and Schema returns that parsed
 * schema. Adding or moving a field means changing the schema, the property, Get and Put together
 * so that the positions still match.
 */
namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	public class UseItemStaminaEvent : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once when the type is first used and shared by all instances.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""UseItemStaminaEvent"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""item_defname"",""type"":""string""},{""name"":""count_of_item"",""type"":""long""},{""name"":""item_denomination"",""type"":""int""},{""name"":""current_stamina"",""type"":""int""},{""name"":""max_stamina"",""type"":""int""}]}");
		public virtual Schema Schema
		{
			get
			{
				return UseItemStaminaEvent._SCHEMA;
			}
		}
		
		public string user_id { get; set; }

		public long client_timestamp { get; set;}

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

		public string item_defname { get; set; }

		public long count_of_item { get; set;}

		public int item_denomination { get; set;}

		public int current_stamina { get; set; }

		public int max_stamina { get; set; }

		public UseItemStaminaEvent()
		{
		}

		/// <summary>
		/// Positions 0 through 21 follow the schema's field order; any other index throws
		/// AvroRuntimeException.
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
			// These two fields allow null in the schema; the other string fields do not.
			case 10: return this.leige_id;
			case 11: return this.allegiance_id;
			case 12: return this.dedupe_index;
			case 13: return this.sop_name;
			case 14: return this.data_version;
			case 15: return this.build_version;
			case 16: return this.EventName;
			case 17: return this.item_defname;
			case 18: return this.count_of_item;
			case 19: return this.item_denomination;
			case 20: return this.current_stamina;
			case 21: return this.max_stamina;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}

		/// <summary>
		/// Each cast unboxes to the exact property type, so the value must already have that type:
		/// Put(1, 5) with a boxed int throws InvalidCastException, while Put(1, 5L) works.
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
			case 17: this.item_defname = (System.String)fieldValue; break;
			case 18: this.count_of_item = (System.Int64)fieldValue; break;
			case 19: this.item_denomination = (System.Int32)fieldValue; break;
			case 20: this.current_stamina = (System.Int32)fieldValue; break;
			case 21: this.max_stamina = (System.Int32)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

		public override String ToString()
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			// The common fields are written by AnalyticEventUtils, and the five event-specific
			// fields follow, each as name=[value] on its own line.
			stringBuilder.Append(AnalyticEventUtils.CommonDataToString(this));
			stringBuilder.AppendFormat("item_defname=[{0}]\n", this.item_defname);
			stringBuilder.AppendFormat("count_of_item=[{0}]\n", this.count_of_item);
			stringBuilder.AppendFormat("item_denomination=[{0}]\n", this.item_denomination);
			stringBuilder.AppendFormat("current_stamina=[{0}]\n", this.current_stamina);
			stringBuilder.AppendFormat("max_stamina=[{0}]\n", this.max_stamina);
			return stringBuilder.ToString();
		}
	}
}
