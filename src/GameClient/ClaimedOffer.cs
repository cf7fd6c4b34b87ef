/*
 * Holds one claimed-offer analytics event as an Avro specific record: a fixed schema is parsed
 * once into a static field, typed properties hold the values, and the positional Get and Put
 * accessors let Avro writers and readers move data in and out. Positions 0–16 are the common
 * player fields that the record also exposes through ICommonEventData. Positions 17–26 carry the
 * offer and purchase details. The order of the schema's field list, the Get cases and the Put
 * cases must stay identical, because Avro addresses fields only by index. ToString takes the
 * common part from AnalyticEventUtils and appends the offer fields for logging.
 */
using Avro;
using Avro.Specific;
using System;
using System.Text;
using System.Collections.Generic;
using GameShared;

namespace GameClient
{	
	public class ClaimedOffer : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once, when the type is initialized, so a malformed string surfaces as a
		/// TypeInitializationException on first use of the class. Field order in this JSON fixes
		/// the positions used by Get and Put. A field added or moved here needs matching cases in
		/// both switches, or values land in the wrong properties.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""ClaimedOffer"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""offer_defname"",""type"":""string""},{""name"":""transaction_id"",""type"":""string""},{""name"":""store_platform"",""type"":""string""},{""name"":""locale"",""type"":""string""},{""name"":""currency"",""type"":""string""},{""name"":""gross_local"",""type"":[""null"",""double""]},{""name"":""first_claim_time"",""type"":[""long"",""null""]},{""name"":""purchased_xp_gained"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""purchased_items"",""type"":{""type"":""map"",""values"":""long""}},{""name"":""transaction_that_triggered_claim"",""type"":""string""}]}");
		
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
		/// These two map to null/string unions, so null is a valid value for them; the other string
		/// fields have plain string types in the schema.
		/// </summary>
		public string leige_id { get; set; }
		public string allegiance_id { get; set; }
		public int dedupe_index { get; set; }
		public string sop_name { get; set; }
		public string data_version { get; set; }
		public string build_version { get; set; }
		public string EventName { get; set; }
		public string offer_defname { get; set; }
		public string transaction_id { get; set; }
		public string store_platform { get; set; }
		public string locale { get; set; }
		public string currency { get; set; }
		
		/// <summary>
		/// Nullable because the schema declares a null/double union, so an unset amount is written
		/// as the union's null branch.
		/// </summary>
		public double? gross_local { get; set; }
		/// <summary>
		/// The schema lists long before null in this union, the reverse of gross_local; either way
		/// null round-trips through the nullable type.
		/// </summary>
		public long? first_claim_time { get; set; }
		/// <summary>
		/// Both maps use string keys and long values, matching the map schema; they stay null until
		/// assigned.
		/// </summary>
		public Dictionary<String, long> purchased_xp_gained { get; set; }
		public Dictionary<String, long> purchased_items { get; set; }
		public string transaction_that_triggered_claim { get; set; }
		
		/// <summary>
		/// Returns the shared static instance, so every record of this type reports the same schema
		/// object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return ClaimedOffer._SCHEMA;
			}
		}
		
		
		/// <summary>
		/// Called with each schema position in turn. Value-type fields come back boxed, and an
		/// unset nullable field boxes to null.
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
				case 19: return this.store_platform;
				case 20: return this.locale;
				case 21: return this.currency;
				case 22: return this.gross_local;
				case 23: return this.first_claim_time;
				case 24: return this.purchased_xp_gained;
				case 25: return this.purchased_items;
				case 26: return this.transaction_that_triggered_claim;
				// Any position outside 0–26 is rejected with the index in the message, not
				// ignored.
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
			
		}
		
		/// <summary>
		/// Fills the record by position. The casts unbox to an exact type: a boxed int passed for
		/// position 1 throws InvalidCastException, and null passed for a non-nullable value field
		/// throws NullReferenceException.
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
				case 19: this.store_platform = (System.String)fieldValue; break;
				case 20: this.locale = (System.String)fieldValue; break;
				case 21: this.currency = (System.String)fieldValue; break;
				// A cast to a nullable type accepts either a boxed double or null, which covers
				// both branches of the union.
				case 22: this.gross_local = (System.Nullable<double>)fieldValue; break;
				case 23: this.first_claim_time = (System.Nullable<long>)fieldValue; break;
				// The value must be a Dictionary<string, long> instance; another IDictionary
				// implementation fails this cast.
				case 24: this.purchased_xp_gained = (Dictionary<string, long>)fieldValue; break;
				case 25: this.purchased_items = (Dictionary<string, long>)fieldValue; break;
				case 26: this.transaction_that_triggered_claim = (System.String)fieldValue; break;
				default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		
		/// <summary>
		/// Each AppendLine adds its own newline after the format's trailing \n, so every entry is
		/// followed by a blank line. For example, offer_defname "gold" gives the line
		/// offer_defname=[gold] followed by an empty line.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder builder = new StringBuilder ();
			// Prepends the shared fields through this record's ICommonEventData view, so only the
			// offer-specific fields are written below.
			builder.Append (AnalyticEventUtils.CommonDataToString (this));
			builder.AppendLine (string.Format ("offer_defname=[{0}]\n", offer_defname));
			builder.AppendLine (string.Format ("transaction_id=[{0}]\n", transaction_id));
			builder.AppendLine (string.Format ("store_platform=[{0}]\n", store_platform));
			builder.AppendLine (string.Format ("locale=[{0}]\n", locale));
			builder.AppendLine (string.Format ("currency=[{0}]\n", currency));
			// A null gross_local formats as empty text, giving gross_local=[].
			builder.AppendLine (string.Format ("gross_local=[{0}]\n", gross_local));
			// The map name goes on one line and the Stringify output on the next.
			builder.AppendLine (string.Format ("purchased_xp_gained\n{0}\n", purchased_xp_gained.Stringify()));
			builder.AppendLine (string.Format ("purchased_items\n{0}\n", purchased_items.Stringify()));
			// Unlike the bracketed entries above, this entry and the next put the value on its own
			// line under the name; a null first_claim_time prints as an empty line.
			builder.AppendLine (string.Format ("first_claim_time\n{0}\n", first_claim_time));
			builder.AppendLine (string.Format ("transaction_that_triggered_claim\n{0}\n", transaction_that_triggered_claim));
			return builder.ToString ();
		}
	}
}
