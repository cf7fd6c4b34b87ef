/*
 * Holds one quest-collection analytics event as an Avro specific record, built the same way as the
 * other event records: a schema is parsed once into a static field, typed properties hold the
 * values, and Get and Put map schema positions to those properties. Positions 0–16 are the common
 * player fields, also exposed through ICommonEventData. Positions 17–24 describe the quest, where
 * it was claimed and three reward maps. The schema order, Get and Put must agree, since Avro
 * serializers address fields only by index. ToString joins the common text from AnalyticEventUtils
 * with the quest fields for logs.
 */
using Avro;
using Avro.Specific;
using System;
using System.Collections.Generic;
using System.Text;
using GameShared;

namespace GameClient
{	
	public class CollectQuest : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed at type initialization. Its 25 fields fix the valid positions at 0–24, and
		/// reordering fields here without changing Get and Put would put values into the wrong
		/// properties.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""CollectQuest"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""quest_id"",""type"":""string""},{""name"":""quest_name"",""type"":""string""},{""name"":""quest_type"",""type"":""string""},{""name"":""recommended"",""type"":""boolean""},{""name"":""claim_location"",""type"":""string""},{""name"":""reward_xp"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""reward_currency"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""reward_item"",""type"":{""type"":""map"",""values"":""long""}}]}");
		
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
		/// Only these two common fields are null/string unions in the schema, so null is a valid
		/// value for them alone among the strings.
		/// </summary>
		public string leige_id { get; set; }
		public string allegiance_id { get; set; }
		public int dedupe_index { get; set; }
		public string sop_name { get; set; }
		public string data_version { get; set; }
		public string build_version { get; set; }
		public string EventName { get; set; }
		public string quest_id { get; set; }
		public string quest_name { get; set; }
		public string quest_type { get; set; }
		/// <summary>
		/// A plain boolean in both the schema and the code, so it always has a value, false unless
		/// set.
		/// </summary>
		public bool recommended { get; set; }
		public string claim_location { get; set; }
		/// <summary>
		/// The three reward maps use string keys and long amounts, per the map schema, and stay
		/// null until assigned.
		/// </summary>
		public Dictionary<String, long> reward_xp { get; set; }
		public Dictionary<String, long> reward_currency { get; set; }
		public Dictionary<String, long> reward_item { get; set; }
		
		/// <summary>
		/// Every instance returns the same static schema object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return CollectQuest._SCHEMA;
			}
		}
		
		/// <summary>
		/// Value-type fields come back boxed. The reward maps come back as the same instances the
		/// record holds, so a caller that changes a returned map also changes this record.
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
				case 17: return this.quest_id;
				case 18: return this.quest_name;
				case 19: return this.quest_type;
				case 20: return this.recommended;
				case 21: return this.claim_location;
				case 22: return this.reward_xp;
				case 23: return this.reward_currency;
				case 24: return this.reward_item;
				// Any position outside 0–24 throws with the index in the message.
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
			
		}
		
		/// <summary>
		/// Unboxing needs the exact runtime type: position 20 takes only a boxed bool, and
		/// positions 22–24 take only Dictionary&lt;string, long&gt; instances.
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
				case 17: this.quest_id = (System.String)fieldValue; break;
				case 18: this.quest_name = (System.String)fieldValue; break;
				case 19: this.quest_type = (System.String)fieldValue; break;
				case 20: this.recommended = (System.Boolean)fieldValue; break;
				case 21: this.claim_location = (System.String)fieldValue; break;
				case 22: this.reward_xp = (Dictionary<string, long>)fieldValue; break;
				case 23: this.reward_currency = (Dictionary<string, long>)fieldValue; break;
				case 24: this.reward_item = (Dictionary<string, long>)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// The scalar entries use AppendLine after a trailing \n, so each is followed by a blank
		/// line. The reward maps use AppendFormat, which adds no newline of its own, so each of
		/// them ends with a single \n.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder builder = new StringBuilder ();
			// Prepends the common player fields via the ICommonEventData view, so only positions
			// 17–24 are written here.
			builder.Append (AnalyticEventUtils.CommonDataToString (this));
			builder.AppendLine (string.Format ("quest_id =[{0}]\n", quest_id));
			builder.AppendLine (string.Format ("quest_name=[{0}]\n", quest_name));
			builder.AppendLine (string.Format ("quest_type=[{0}]\n", quest_type));
			builder.AppendLine (string.Format ("recommended=[{0}]\n", recommended));
			builder.AppendLine (string.Format ("claim_location=[{0}]\n", claim_location));
			// Each reward map prints its name on one line and its Stringify output on the next.
			builder.AppendFormat("reward_xp\n{0}\n", reward_xp.Stringify());
			builder.AppendFormat("reward_currency\n{0}\n", reward_currency.Stringify());
			builder.AppendFormat("reward_item\n{0}\n", reward_item.Stringify());
			return builder.ToString ();
		}
	}
}
