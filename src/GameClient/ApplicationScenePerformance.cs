/*
 * Holds one scene-performance analytics event as a flat record of 35 fields that the Avro specific
 * API can read and write by position. The static schema fixes field order and types. Get and Put
 * map each position from 0 to 34 onto the matching property, so a reader fills an instance through
 * Put and a writer reads it back through Get in the same order. The first 17 fields repeat, with
 * the same names, types and positions, in the other event class in this document. ToString renders
 * those shared fields through AnalyticEventUtils before listing the frame-rate, hitch, memory and
 * scene fields.
 */
using System.Text;
using Avro;
using Avro.Specific;
using Avro.File;
using Avro.Generic;

namespace GameClient
{
	/// <summary>
	/// Every property below is a plain get/set over its backing field with no validation, so any
	/// value is stored exactly as given, including null strings and negative counts.
	/// </summary>
	public class ApplicationScenePerformance : ISpecificRecord, IAnalyticEvent, ICommonEventData
	{
		/// <summary>
		/// Parsed once when the type is first used and shared by every instance. If the JSON fails
		/// to parse, that first use throws TypeInitializationException. The field order in this
		/// JSON defines the positions used by Get and Put, so adding, removing or reordering a
		/// field means changing both switches to match.
		/// </summary>
		public static Schema _SCHEMA = Schema.Parse(@"{""type"":""record"",""name"":""ApplicationScenePerformance"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""avgfps"",""type"":""float""},{""name"":""minfps"",""type"":""float""},{""name"":""memoryused"",""type"":""long""},{""name"":""timeunder30"",""type"":""float""},{""name"":""timeunder20"",""type"":""float""},{""name"":""timeunder10"",""type"":""float""},{""name"":""framesunder30"",""type"":""int""},{""name"":""framesunder20"",""type"":""int""},{""name"":""framesunder10"",""type"":""int""},{""name"":""totalframes"",""type"":""int""},{""name"":""framehitchunder20"",""type"":""int""},{""name"":""framehitchunder10"",""type"":""int""},{""name"":""timehitchunder20"",""type"":""float""},{""name"":""timehitchunder10"",""type"":""float""},{""name"":""scenetime"",""type"":""float""},{""name"":""scenename"",""type"":""string""},{""name"":""firsttimeinscene"",""type"":""boolean""},{""name"":""clientpause"",""type"":""boolean""}]}");
		/// <summary>
		/// Returns the shared static instance rather than a new one, so every record of this type
		/// reports the same Schema object.
		/// </summary>
		public virtual Schema Schema
		{
			get
			{
				return ApplicationScenePerformance._SCHEMA;
			}
		}
		private string _user_id;
		/// <summary>
		/// The schema attaches timestamp-millis to this field, but the class stores and returns the
		/// raw long with no conversion.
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
		/// Only this field and allegiance_id are declared in the schema as a union with null; every
		/// other string field has a plain string type.
		/// </summary>
		private string _leige_id;
		private string _allegiance_id;
		private int _dedupe_index;
		private string _sop_name;
		private string _data_version;
		private string _build_version;
		private string _EventName;
		private float _avgfps;
		private float _minfps;
		private long _memoryused;
		private float _timeunder30;
		private float _timeunder20;
		private float _timeunder10;
		private int _framesunder30;
		private int _framesunder20;
		private int _framesunder10;
		private int _totalframes;
		private int _framehitchunder20;
		private int _framehitchunder10;
		private float _timehitchunder20;
		private float _timehitchunder10;
		private float _scenetime;
		private string _scenename;
		private bool _firsttimeinscene;
		private bool _clientpause;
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
		public float avgfps
		{
			get
			{
				return this._avgfps;
			}
			set
			{
				this._avgfps = value;
			}
		}
		public float minfps
		{
			get
			{
				return this._minfps;
			}
			set
			{
				this._minfps = value;
			}
		}
		public long memoryused
		{
			get
			{
				return this._memoryused;
			}
			set
			{
				this._memoryused = value;
			}
		}
		public float timeunder30
		{
			get
			{
				return this._timeunder30;
			}
			set
			{
				this._timeunder30 = value;
			}
		}
		public float timeunder20
		{
			get
			{
				return this._timeunder20;
			}
			set
			{
				this._timeunder20 = value;
			}
		}
		public float timeunder10
		{
			get
			{
				return this._timeunder10;
			}
			set
			{
				this._timeunder10 = value;
			}
		}
		public int framesunder30
		{
			get
			{
				return this._framesunder30;
			}
			set
			{
				this._framesunder30 = value;
			}
		}
		public int framesunder20
		{
			get
			{
				return this._framesunder20;
			}
			set
			{
				this._framesunder20 = value;
			}
		}
		public int framesunder10
		{
			get
			{
				return this._framesunder10;
			}
			set
			{
				this._framesunder10 = value;
			}
		}
		public int totalframes
		{
			get
			{
				return this._totalframes;
			}
			set
			{
				this._totalframes = value;
			}
		}
		public int framehitchunder20
		{
			get
			{
				return this._framehitchunder20;
			}
			set
			{
				this._framehitchunder20 = value;
			}
		}
		public int framehitchunder10
		{
			get
			{
				return this._framehitchunder10;
			}
			set
			{
				this._framehitchunder10 = value;
			}
		}
		public float timehitchunder20
		{
			get
			{
				return this._timehitchunder20;
			}
			set
			{
				this._timehitchunder20 = value;
			}
		}
		public float timehitchunder10
		{
			get
			{
				return this._timehitchunder10;
			}
			set
			{
				this._timehitchunder10 = value;
			}
		}
		public float scenetime
		{
			get
			{
				return this._scenetime;
			}
			set
			{
				this._scenetime = value;
			}
		}
		public string scenename
		{
			get
			{
				return this._scenename;
			}
			set
			{
				this._scenename = value;
			}
		}
		public bool firsttimeinscene
		{
			get
			{
				return this._firsttimeinscene;
			}
			set
			{
				this._firsttimeinscene = value;
			}
		}
		public bool clientpause
		{
			get
			{
				return this._clientpause;
			}
			set
			{
				this._clientpause = value;
			}
		}
		/// <summary>
		/// Returns the property at Avro position fieldPos as object, boxing value types. Callers
		/// must unbox to the exact schema type: long for 1, 4, 9 and 19, and float for 17, 18, 20
		/// to 22 and 29 to 31. Any position outside 0 to 34 throws AvroRuntimeException; for
		/// example, Get(35) fails with "Bad index 35 in Get()".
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
				return this.avgfps;
			case 18:
				return this.minfps;
			case 19:
				return this.memoryused;
			case 20:
				return this.timeunder30;
			case 21:
				return this.timeunder20;
			case 22:
				return this.timeunder10;
			case 23:
				return this.framesunder30;
			case 24:
				return this.framesunder20;
			case 25:
				return this.framesunder10;
			case 26:
				return this.totalframes;
			case 27:
				return this.framehitchunder20;
			case 28:
				return this.framehitchunder10;
			case 29:
				return this.timehitchunder20;
			case 30:
				return this.timehitchunder10;
			case 31:
				return this.scenetime;
			case 32:
				return this.scenename;
			case 33:
				return this.firsttimeinscene;
			case 34:
				return this.clientpause;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			}
		}
		/// <summary>
		/// Stores fieldValue through a direct unboxing cast, so the boxed value must be exactly the
		/// field's type. Put(19, 1024L) works, but Put(19, 1024) with a boxed int throws
		/// InvalidCastException. A null for any int, long, float or bool position throws
		/// NullReferenceException, while null is accepted for string positions. An unknown position
		/// throws AvroRuntimeException before any field is changed.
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
				this.avgfps = (float)fieldValue;
				break;
			case 18:
				this.minfps = (float)fieldValue;
				break;
			case 19:
				this.memoryused = (long)fieldValue;
				break;
			case 20:
				this.timeunder30 = (float)fieldValue;
				break;
			case 21:
				this.timeunder20 = (float)fieldValue;
				break;
			case 22:
				this.timeunder10 = (float)fieldValue;
				break;
			case 23:
				this.framesunder30 = (int)fieldValue;
				break;
			case 24:
				this.framesunder20 = (int)fieldValue;
				break;
			case 25:
				this.framesunder10 = (int)fieldValue;
				break;
			case 26:
				this.totalframes = (int)fieldValue;
				break;
			case 27:
				this.framehitchunder20 = (int)fieldValue;
				break;
			case 28:
				this.framehitchunder10 = (int)fieldValue;
				break;
			case 29:
				this.timehitchunder20 = (float)fieldValue;
				break;
			case 30:
				this.timehitchunder10 = (float)fieldValue;
				break;
			case 31:
				this.scenetime = (float)fieldValue;
				break;
			case 32:
				this.scenename = (string)fieldValue;
				break;
			case 33:
				this.firsttimeinscene = (bool)fieldValue;
				break;
			case 34:
				this.clientpause = (bool)fieldValue;
				break;
			default:
				throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}
		/// <summary>
		/// Builds a multi-line dump. It starts with whatever text
		/// AnalyticEventUtils.CommonDataToString returns for the 17 shared fields, then adds the 18
		/// event-specific fields, each as name=[value] followed by a newline. Because the common
		/// part comes from that helper, changes to how the shared fields print belong there, not
		/// here.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(AnalyticEventUtils.CommonDataToString(this));
			// AppendFormat without a format provider uses the current culture, so floats print
			// with that culture's decimal separator. For example, avgfps 59.5 appears as
			// avgfps=[59.5] under a culture that uses a period and avgfps=[59,5] under one that
			// uses a comma.
			stringBuilder.AppendFormat("avgfps=[{0}]\n", this.avgfps);
			stringBuilder.AppendFormat("minfps=[{0}]\n", this.minfps);
			// memoryused is a long, so values above the int range print in full here and travel as
			// a long through Get and Put at position 19.
			stringBuilder.AppendFormat("memoryused=[{0}]\n", this.memoryused);
			stringBuilder.AppendFormat("timeunder30=[{0}]\n", this.timeunder30);
			stringBuilder.AppendFormat("timeunder20=[{0}]\n", this.timeunder20);
			stringBuilder.AppendFormat("timeunder10=[{0}]\n", this.timeunder10);
			stringBuilder.AppendFormat("framesunder30=[{0}]\n", this.framesunder30);
			stringBuilder.AppendFormat("framesunder20=[{0}]\n", this.framesunder20);
			stringBuilder.AppendFormat("framesunder10=[{0}]\n", this.framesunder10);
			stringBuilder.AppendFormat("totalframes=[{0}]\n", this.totalframes);
			stringBuilder.AppendFormat("framehitchunder20=[{0}]\n", this.framehitchunder20);
			stringBuilder.AppendFormat("framehitchunder10=[{0}]\n", this.framehitchunder10);
			stringBuilder.AppendFormat("timehitchunder20=[{0}]\n", this.timehitchunder20);
			stringBuilder.AppendFormat("timehitchunder10=[{0}]\n", this.timehitchunder10);
			stringBuilder.AppendFormat("scenetime=[{0}]\n", this.scenetime);
			// A null scenename is formatted as an empty string, which gives scenename=[] rather
			// than an exception.
			stringBuilder.AppendFormat("scenename=[{0}]\n", this.scenename);
			// Booleans format as True or False, following bool.ToString.
			stringBuilder.AppendFormat("firsttimeinscene=[{0}]\n", this.firsttimeinscene);
			stringBuilder.AppendFormat("clientpause=[{0}]\n", this.clientpause);
			return stringBuilder.ToString();
		}
	}
}
