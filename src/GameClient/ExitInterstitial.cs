/*
 * Holds one analytics event record of twenty-three fields and lets the Avro library read and write
 * it by field position. The first seventeen are the common set shared with ExitGame and
 * EnterOfferStore. Positions 17 to 22 add platform, offer_defname, locale, currency, gross_local
 * and ui_funnel_id. Get and Put map each position to a property in the schema's order. ToString
 * prints the common data through AnalyticEventUtils and then lists the six added fields.
 */
#pragma warning disable 1591

namespace GameClient
{
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
	
	public class ExitInterstitial : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once on first use and shared by every instance. Get and Put rely on the schema
		/// order, so moving or inserting a field anywhere but the end shifts the later case
		/// numbers. gross_local is a union of null and double and ui_funnel_id a union of string
		/// and null, so both may be left unset; platform, offer_defname, locale and currency are
		/// plain strings.
		/// </summary>
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""ExitInterstitial"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""platform"",""type"":""string""},{""name"":""offer_defname"",""type"":""string""},{""name"":""locale"",""type"":""string""},{""name"":""currency"",""type"":""string""},{""name"":""gross_local"",""type"":[""null"",""double""]},{""name"":""ui_funnel_id"",""type"":[""string"",""null""]}]}");
		/// <summary>
		/// Returns the static schema object itself, so every instance reports the same one.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return ExitInterstitial._SCHEMA;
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
		private string _platform;
		private string _offer_defname;
		private string _locale;
		private string _currency;
		/// <summary>
		/// Nullable so that the null branch of the gross_local union has a C# value. When no value
		/// is set it stays null, not zero.
		/// </summary>
		private System.Nullable<double> _gross_local;
		/// <summary>
		/// The schema lists string before null in this union, the reverse of the other nullable
		/// fields, yet the property is a plain string that may hold either.
		/// </summary>
		private string _ui_funnel_id;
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

		public string platform
		{
			get
			{
				return this._platform;
			}
			set
			{
				this._platform = value;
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

		/// <summary>
		/// A null value corresponds to the null branch of the union, and any other value, such as
		/// 4.99, to the double branch.
		/// </summary>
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

		public string ui_funnel_id
		{
			get
			{
				return this._ui_funnel_id;
			}
			set
			{
				this._ui_funnel_id = value;
			}
		}

		/// <summary>
		/// Returns the field at a schema position as an object. A gross_local with a value boxes to
		/// a plain double, and one without a value boxes to null, so position 21 yields either a
		/// double or null. Positions past 22 throw AvroRuntimeException.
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
			case 17: return this.platform;
			case 18: return this.offer_defname;
			case 19: return this.locale;
			case 20: return this.currency;
			case 21: return this.gross_local;
			case 22: return this.ui_funnel_id;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		
		/// <summary>
		/// Assigns by schema position with casts that need the exact runtime type. For instance, a
		/// boxed long at position 2 throws InvalidCastException because keep_level unboxes to int.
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
			case 17: this.platform = (System.String)fieldValue; break;
			case 18: this.offer_defname = (System.String)fieldValue; break;
			case 19: this.locale = (System.String)fieldValue; break;
			case 20: this.currency = (System.String)fieldValue; break;
			// Accepts either null, which leaves gross_local without a value, or a boxed double
			// such as 12.5; a boxed float or int here throws InvalidCastException.
			case 21: this.gross_local = (System.Nullable<System.Double>)fieldValue; break;
			case 22: this.ui_funnel_id = (System.String)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

		/// <summary>
		/// Prints the six added fields in a different order from the schema. Each ends with the
		/// explicit \n plus AppendLine's newline, so entries are split by blank lines, and a null
		/// gross_local prints as empty brackets.
		/// </summary>
		public override string ToString()
		{
		    StringBuilder buffer = new StringBuilder();

            buffer.Append(AnalyticEventUtils.CommonDataToString(this));
		    
            buffer.AppendLine(string.Format("offer_defname=[{0}]\n", offer_defname));
            buffer.AppendLine(string.Format("locale=[{0}]\n", locale));
            buffer.AppendLine(string.Format("platform=[{0}]\n", platform));
            buffer.AppendLine(string.Format("currency=[{0}]\n", currency));
            // Formats with the current culture, so 4.5 prints as 4,5 on a machine whose culture
            // uses a comma as decimal separator.
            buffer.AppendLine(string.Format("gross_local=[{0}]\n", gross_local));
            buffer.AppendLine(string.Format("ui_funnel_id=[{0}]\n", ui_funnel_id));

		    return buffer.ToString();
		}
	}
}
