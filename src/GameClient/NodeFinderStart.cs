/*
 * Holds one analytic event record with 23 positional fields, which Avro's specific reader and
 * writer access through Get and Put by index 0–22. Indices 0–16 repeat the shared player and build
 * block used by the other NodeFinder records. Indices 17–22 hold search_guid, condition,
 * distance_from_home, node_def, min_level and max_level. The schema string, the property list and
 * both switches must agree on that order, because Avro resolves every field by its position alone.
 * ToString prints the shared block through AnalyticEventUtils, then the six event-specific values.
 */
namespace GameClient {
	using System;
	using System.Text;
	using Avro;
	using Avro.Specific;
public class NodeFinderStart : global::Avro.Specific.ISpecificRecord, IAnalyticEvent, ICommonEventData {

    /// <summary>
    /// Static, so it is parsed once per type and returned for every instance. A parse failure
    /// surfaces as TypeInitializationException on first use of the class. The order of the fields
    /// array fixes each field's fieldPos; for example, node_def is the twenty-first entry and
    /// therefore case 20 in Get and Put.
    /// </summary>
    public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""NodeFinderStart"",""namespace"":""GameClient"",""fields"":[{""name"":""user_id"",""type"":""string""},{""name"":""client_timestamp"",""type"":""long"",""logicalType"":""timestamp-millis""},{""name"":""keep_level"",""type"":""int""},{""name"":""lord_level"",""type"":""int""},{""name"":""player_power"",""type"":""long""},{""name"":""player_vip_level"",""type"":""int""},{""name"":""vip_active"",""type"":""boolean""},{""name"":""loc_x"",""type"":""int""},{""name"":""loc_y"",""type"":""int""},{""name"":""loc_k"",""type"":""long""},{""name"":""leige_id"",""type"":[""null"",""string""]},{""name"":""allegiance_id"",""type"":[""null"",""string""]},{""name"":""dedupe_index"",""type"":""int""},{""name"":""sop_name"",""type"":""string""},{""name"":""data_version"",""type"":""string""},{""name"":""build_version"",""type"":""string""},{""name"":""EventName"",""type"":""string""},{""name"":""search_guid"",""type"":""string""},{""name"":""condition"",""type"":""string""},{""name"":""distance_from_home"",""type"":""float""},{""name"":""node_def"",""type"":""string""},{""name"":""min_level"",""type"":""int""},{""name"":""max_level"",""type"":""int""}]}");
    /// <summary>
    /// All fields default to null, 0 or false until assigned, so an untouched record reports zeros
    /// and null strings.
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
    private string _search_guid;
    private string _condition;
    private float _distance_from_home;
    private string _node_def;
    private int _min_level;
    private int _max_level;
    /// <summary>
    /// Returns the shared static schema unless a subclass overrides this virtual property.
    /// </summary>
    public virtual Schema Schema {
      get {
        return NodeFinderStart._SCHEMA;
      }
    }
    public string user_id {
      get {
        return this._user_id;
      }
      set {
        this._user_id = value;
      }
    }
    /// <summary>
    /// Marked timestamp-millis in the schema, but the property itself is a plain long and Put
    /// requires a boxed Int64.
    /// </summary>
    public long client_timestamp {
      get {
        return this._client_timestamp;
      }
      set {
        this._client_timestamp = value;
      }
    }
    public int keep_level {
      get {
        return this._keep_level;
      }
      set {
        this._keep_level = value;
      }
    }
    public int lord_level {
      get {
        return this._lord_level;
      }
      set {
        this._lord_level = value;
      }
    }
    public long player_power {
      get {
        return this._player_power;
      }
      set {
        this._player_power = value;
      }
    }
    public int player_vip_level {
      get {
        return this._player_vip_level;
      }
      set {
        this._player_vip_level = value;
      }
    }
    public bool vip_active {
      get {
        return this._vip_active;
      }
      set {
        this._vip_active = value;
      }
    }
    public int loc_x {
      get {
        return this._loc_x;
      }
      set {
        this._loc_x = value;
      }
    }
    public int loc_y {
      get {
        return this._loc_y;
      }
      set {
        this._loc_y = value;
      }
    }
    public long loc_k {
      get {
        return this._loc_k;
      }
      set {
        this._loc_k = value;
      }
    }
    /// <summary>
    /// Its schema type is a union of null and string, so null is valid here; allegiance_id is the
    /// only other such field.
    /// </summary>
    public string leige_id {
      get {
        return this._leige_id;
      }
      set {
        this._leige_id = value;
      }
    }
    public string allegiance_id {
      get {
        return this._allegiance_id;
      }
      set {
        this._allegiance_id = value;
      }
    }
    public int dedupe_index {
      get {
        return this._dedupe_index;
      }
      set {
        this._dedupe_index = value;
      }
    }
    public string sop_name {
      get {
        return this._sop_name;
      }
      set {
        this._sop_name = value;
      }
    }
    public string data_version {
      get {
        return this._data_version;
      }
      set {
        this._data_version = value;
      }
    }
    public string build_version {
      get {
        return this._build_version;
      }
      set {
        this._build_version = value;
      }
    }
    public string EventName {
      get {
        return this._EventName;
      }
      set {
        this._EventName = value;
      }
    }
    /// <summary>
    /// Sits at position 17, directly after the shared block, as it does in NodeFinderFound and
    /// NodeFinderStop.
    /// </summary>
    public string search_guid {
      get {
        return this._search_guid;
      }
      set {
        this._search_guid = value;
      }
    }
    public string condition {
      get {
        return this._condition;
      }
      set {
        this._condition = value;
      }
    }
    /// <summary>
    /// A float, so Put needs a boxed Single; a boxed double for this field fails the cast.
    /// </summary>
    public float distance_from_home {
      get {
        return this._distance_from_home;
      }
      set {
        this._distance_from_home = value;
      }
    }
    public string node_def {
      get {
        return this._node_def;
      }
      set {
        this._node_def = value;
      }
    }
    /// <summary>
    /// Nothing here relates min_level to max_level; each setter stores any int it is given.
    /// </summary>
    public int min_level {
      get {
        return this._min_level;
      }
      set {
        this._min_level = value;
      }
    }
    public int max_level {
      get {
        return this._max_level;
      }
      set {
        this._max_level = value;
      }
    }
    /// <summary>
    /// Looks up the property for a schema index and returns it as object. For example, Get(19)
    /// returns distance_from_home as a boxed float, and Get(20) returns node_def, which may be
    /// null.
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
      case 17: return this.search_guid;
      case 18: return this.condition;
      case 19: return this.distance_from_home;
      case 20: return this.node_def;
      case 21: return this.min_level;
      case 22: return this.max_level;
      // Reached for any index below 0 or above 22. The thrown message names the index, for example
      // "Bad index 23 in Get()".
      default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
      };
    }
    /// <summary>
    /// Assigns through the property setter for a schema index. Value-type positions unbox, so the
    /// boxed type must match exactly: a boxed Int32 at 1 or 4 throws InvalidCastException, and null
    /// at any value-type position throws NullReferenceException. String positions accept null
    /// because the reference cast succeeds.
    /// </summary>
    public virtual void Put(int fieldPos, object fieldValue) {
      switch (fieldPos) {
      case 0: this.user_id = (System.String)fieldValue; break;
      // Unboxing to Int64 requires a boxed long, not any integer type.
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
      case 17: this.search_guid = (System.String)fieldValue; break;
      case 18: this.condition = (System.String)fieldValue; break;
      // Unboxing to Single requires a boxed float.
      case 19: this.distance_from_home = (System.Single)fieldValue; break;
      case 20: this.node_def = (System.String)fieldValue; break;
      case 21: this.min_level = (System.Int32)fieldValue; break;
      case 22: this.max_level = (System.Int32)fieldValue; break;
      // Indices beyond 22 throw here, and no field is modified.
      default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
      };
  }
    /// <summary>
    /// Produces the shared-field text from AnalyticEventUtils, followed by one "name=[value]" line
    /// for each of the six fields from index 17 on.
    /// </summary>
    public override String ToString() {
      StringBuilder buffer = new StringBuilder();
      // The helper receives this as the shared-data view, so changes to how positions 0–16 print
      // belong there, not here.
      buffer.Append(AnalyticEventUtils.CommonDataToString(this));
      buffer.AppendFormat("search_guid=[{0}]\n", this.search_guid);
buffer.AppendFormat("condition=[{0}]\n", this.condition);
// Formatting uses the current culture, so a value such as 2.5 may print as 2,5. Null strings such
// as condition print as empty brackets.
buffer.AppendFormat("distance_from_home=[{0}]\n", this.distance_from_home);
buffer.AppendFormat("node_def=[{0}]\n", this.node_def);
buffer.AppendFormat("min_level=[{0}]\n", this.min_level);
buffer.AppendFormat("max_level=[{0}]\n", this.max_level);
      return buffer.ToString();
    }
  }
}
