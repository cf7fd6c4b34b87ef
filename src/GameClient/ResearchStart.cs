/*
 * Holds one analytics record describing a research action, with layout fixed by the Avro schema in
 * _SCHEMA. It has the same seventeen common fields as the other event records, then research
 * details, two maps, and two groups of resource amounts: cost_ fields and paid_ fields. Avro's
 * specific reader and writer use Get and Put with zero-based positions 0 to 38, which must follow
 * the schema's field order. The properties store values without validation. ToString combines
 * AnalyticEventUtils.CommonDataToString, the research fields formatted locally, and
 * AnalyticEventUtils.CommonCostDataToString, which receives this record and thereby the cost and
 * paid members exposed through IAnalyticCost.
 */
using System.Collections.Generic;
using System.Text;
using Avro;
using Avro.Specific;

namespace GameClient {

  public class ResearchStart : ISpecificRecord, IAnalyticEvent, IAnalyticCost, ICommonEventData{
    /// <summary>
    /// Parsed once on first use of the class and shared by all instances. The schema has 39 fields,
    /// matching the 39 cases in Get and Put. Any change to field order or types must be mirrored in
    /// the private fields, the properties, both switches and the casts in Put.
    /// </summary>
    public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ResearchStart\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"research_iid\",\"type\":\"long\"},{\"name\":\"research_defname\",\"type\":[\"null\",\"string\"]},{\"name\":\"research_rank\",\"type\":[\"null\",\"int\"]},{\"name\":\"research_category\",\"type\":[\"null\",\"string\"]},{\"name\":\"research_new_value\",\"type\":[\"null\",\"string\"]},{\"name\":\"research_start_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"research_finish_time\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"seconds_rushed\",\"type\":[\"null\",\"long\"]},{\"name\":\"research_boosts\",\"type\":{\"type\":\"map\",\"values\":\"float\"}},{\"name\":\"cost_curr_food\",\"type\":\"int\"},{\"name\":\"cost_curr_wood\",\"type\":\"int\"},{\"name\":\"cost_curr_stone\",\"type\":\"int\"},{\"name\":\"cost_curr_iron\",\"type\":\"int\"},{\"name\":\"cost_curr_gold\",\"type\":\"int\"},{\"name\":\"cost_item\",\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"paid_curr_food\",\"type\":\"int\"},{\"name\":\"paid_curr_wood\",\"type\":\"int\"},{\"name\":\"paid_curr_stone\",\"type\":\"int\"},{\"name\":\"paid_curr_iron\",\"type\":\"int\"},{\"name\":\"paid_curr_freegold\",\"type\":\"int\"},{\"name\":\"paid_curr_paidgold\",\"type\":\"int\"},{\"name\":\"paid_item\",\"type\":{\"type\":\"map\",\"values\":\"int\"}}]}");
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
    /// Plain long in the schema, not a union, so unlike the research fields that follow it cannot
    /// be null and defaults to 0.
    /// </summary>
    private long _research_iid;
    private string _research_defname;
    /// <summary>
    /// Nullable because the schema types it as ["null","int"]; research_defname, research_category
    /// and research_new_value are the matching nullable string unions.
    /// </summary>
    private int? _research_rank;
    private string _research_category;
    private string _research_new_value;
    /// <summary>
    /// Both research times are plain long values in the schema. Nothing in this class relates start
    /// to finish or checks that finish is not earlier than start.
    /// </summary>
    private long _research_start_time;
    private long _research_finish_time;
    /// <summary>
    /// Nullable long from the union ["null","long"], so an absent value stays distinct from 0.
    /// </summary>
    private long? _seconds_rushed;
    /// <summary>
    /// Backs an Avro map with float values. Avro map keys are strings, hence the string key type.
    /// The field starts null, and the schema type is not nullable, so a caller must assign a
    /// dictionary before the record is written.
    /// </summary>
    private Dictionary<string, float> _research_boosts;
    private int _cost_curr_food;
    private int _cost_curr_wood;
    private int _cost_curr_stone;
    private int _cost_curr_iron;
    private int _cost_curr_gold;
    /// <summary>
    /// Avro map of int values. cost_item and paid_item share this type, so Put's cast cannot tell
    /// them apart; the position alone decides which one is set.
    /// </summary>
    private Dictionary<string, int> _cost_item;
    private int _paid_curr_food;
    private int _paid_curr_wood;
    private int _paid_curr_stone;
    private int _paid_curr_iron;
    /// <summary>
    /// The paid_ group splits gold into two amounts, freegold and paidgold, while the cost_ group
    /// has a single cost_curr_gold. As a result, the two groups do not line up member for member.
    /// </summary>
    private int _paid_curr_freegold;
    private int _paid_curr_paidgold;
    private Dictionary<string, int> _paid_item;

    /// <summary>
    /// ISpecificRecord requires this property. It returns the shared static schema unless a
    /// subclass overrides it.
    /// </summary>
    public virtual Schema Schema
    {
      get
      {
        return ResearchStart._SCHEMA;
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

    public long research_iid
    {
      get
      {
        return this._research_iid;
      }
      set
      {
        this._research_iid = value;
      }
    }

    public string research_defname
    {
      get
      {
        return this._research_defname;
      }
      set
      {
        this._research_defname = value;
      }
    }

    public int? research_rank
    {
      get
      {
        return this._research_rank;
      }
      set
      {
        this._research_rank = value;
      }
    }

    public string research_category
    {
      get
      {
        return this._research_category;
      }
      set
      {
        this._research_category = value;
      }
    }

    public string research_new_value
    {
      get
      {
        return this._research_new_value;
      }
      set
      {
        this._research_new_value = value;
      }
    }

    public long research_start_time
    {
      get
      {
        return this._research_start_time;
      }
      set
      {
        this._research_start_time = value;
      }
    }

    public long research_finish_time
    {
      get
      {
        return this._research_finish_time;
      }
      set
      {
        this._research_finish_time = value;
      }
    }

    public long? seconds_rushed
    {
      get
      {
        return this._seconds_rushed;
      }
      set
      {
        this._seconds_rushed = value;
      }
    }

    /// <summary>
    /// Returns and stores the dictionary reference itself. Changes made through a reference
    /// obtained here, or passed in, therefore show up in this record.
    /// </summary>
    public Dictionary<string, float> research_boosts
    {
      get
      {
        return this._research_boosts;
      }
      set
      {
        this._research_boosts = value;
      }
    }

    public int cost_curr_food
    {
      get
      {
        return this._cost_curr_food;
      }
      set
      {
        this._cost_curr_food = value;
      }
    }

    public int cost_curr_wood
    {
      get
      {
        return this._cost_curr_wood;
      }
      set
      {
        this._cost_curr_wood = value;
      }
    }

    public int cost_curr_stone
    {
      get
      {
        return this._cost_curr_stone;
      }
      set
      {
        this._cost_curr_stone = value;
      }
    }

    public int cost_curr_iron
    {
      get
      {
        return this._cost_curr_iron;
      }
      set
      {
        this._cost_curr_iron = value;
      }
    }

    public int cost_curr_gold
    {
      get
      {
        return this._cost_curr_gold;
      }
      set
      {
        this._cost_curr_gold = value;
      }
    }

    public Dictionary<string, int> cost_item
    {
      get
      {
        return this._cost_item;
      }
      set
      {
        this._cost_item = value;
      }
    }

    public int paid_curr_food
    {
      get
      {
        return this._paid_curr_food;
      }
      set
      {
        this._paid_curr_food = value;
      }
    }

    public int paid_curr_wood
    {
      get
      {
        return this._paid_curr_wood;
      }
      set
      {
        this._paid_curr_wood = value;
      }
    }

    public int paid_curr_stone
    {
      get
      {
        return this._paid_curr_stone;
      }
      set
      {
        this._paid_curr_stone = value;
      }
    }

    public int paid_curr_iron
    {
      get
      {
        return this._paid_curr_iron;
      }
      set
      {
        this._paid_curr_iron = value;
      }
    }

    public int paid_curr_freegold
    {
      get
      {
        return this._paid_curr_freegold;
      }
      set
      {
        this._paid_curr_freegold = value;
      }
    }

    public int paid_curr_paidgold
    {
      get
      {
        return this._paid_curr_paidgold;
      }
      set
      {
        this._paid_curr_paidgold = value;
      }
    }

    public Dictionary<string, int> paid_item
    {
      get
      {
        return this._paid_item;
      }
      set
      {
        this._paid_item = value;
      }
    }

    /// <summary>
    /// Returns the value at a schema position, boxed for value types. For example, fieldPos 19
    /// yields null when research_rank is unset, and fieldPos 25 yields the research_boosts
    /// dictionary reference. Positions outside 0 to 38 throw AvroRuntimeException naming the bad
    /// index.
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
          return this.research_iid;
        case 18:
          return this.research_defname;
        case 19:
          return this.research_rank;
        case 20:
          return this.research_category;
        case 21:
          return this.research_new_value;
        case 22:
          return this.research_start_time;
        case 23:
          return this.research_finish_time;
        case 24:
          return this.seconds_rushed;
        case 25:
          return this.research_boosts;
        case 26:
          return this.cost_curr_food;
        case 27:
          return this.cost_curr_wood;
        case 28:
          return this.cost_curr_stone;
        case 29:
          return this.cost_curr_iron;
        case 30:
          return this.cost_curr_gold;
        case 31:
          return this.cost_item;
        case 32:
          return this.paid_curr_food;
        case 33:
          return this.paid_curr_wood;
        case 34:
          return this.paid_curr_stone;
        case 35:
          return this.paid_curr_iron;
        case 36:
          return this.paid_curr_freegold;
        case 37:
          return this.paid_curr_paidgold;
        case 38:
          return this.paid_item;
        default:
          throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
      }
    }

    /// <summary>
    /// Stores a value at a schema position by exact-type casts. A boxed int at position 17
    /// (research_iid) or 22 throws InvalidCastException instead of widening to long. Null throws at
    /// every value-type position except 19 and 24, which are nullable.
    /// </summary>
    public virtual void Put(int fieldPos, object fieldValue)
    {
      switch (fieldPos)
      {
        case 0:
          this.user_id = (string) fieldValue;
          break;
        case 1:
          this.client_timestamp = (long) fieldValue;
          break;
        case 2:
          this.keep_level = (int) fieldValue;
          break;
        case 3:
          this.lord_level = (int) fieldValue;
          break;
        case 4:
          this.player_power = (long) fieldValue;
          break;
        case 5:
          this.player_vip_level = (int) fieldValue;
          break;
        case 6:
          this.vip_active = (bool) fieldValue;
          break;
        case 7:
          this.loc_x = (int) fieldValue;
          break;
        case 8:
          this.loc_y = (int) fieldValue;
          break;
        case 9:
          this.loc_k = (long) fieldValue;
          break;
        case 10:
          this.leige_id = (string) fieldValue;
          break;
        case 11:
          this.allegiance_id = (string) fieldValue;
          break;
        case 12:
          this.dedupe_index = (int) fieldValue;
          break;
        case 13:
          this.sop_name = (string) fieldValue;
          break;
        case 14:
          this.data_version = (string) fieldValue;
          break;
        case 15:
          this.build_version = (string) fieldValue;
          break;
        case 16:
          this.EventName = (string) fieldValue;
          break;
        case 17:
          this.research_iid = (long) fieldValue;
          break;
        case 18:
          this.research_defname = (string) fieldValue;
          break;
        case 19:
          // Unboxing to int? maps a null object to a null rank. A boxed long would throw even
          // though the value may fit in an int.
          this.research_rank = (int?) fieldValue;
          break;
        case 20:
          this.research_category = (string) fieldValue;
          break;
        case 21:
          this.research_new_value = (string) fieldValue;
          break;
        case 22:
          this.research_start_time = (long) fieldValue;
          break;
        case 23:
          this.research_finish_time = (long) fieldValue;
          break;
        case 24:
          this.seconds_rushed = (long?) fieldValue;
          break;
        case 25:
          // A reference cast, so the object must be a Dictionary<string, float>. Another
          // dictionary type, such as one with double values, throws InvalidCastException. Null is
          // accepted by the cast.
          this.research_boosts = (Dictionary<string, float>) fieldValue;
          break;
        case 26:
          this.cost_curr_food = (int) fieldValue;
          break;
        case 27:
          this.cost_curr_wood = (int) fieldValue;
          break;
        case 28:
          this.cost_curr_stone = (int) fieldValue;
          break;
        case 29:
          this.cost_curr_iron = (int) fieldValue;
          break;
        case 30:
          this.cost_curr_gold = (int) fieldValue;
          break;
        case 31:
          this.cost_item = (Dictionary<string, int>) fieldValue;
          break;
        case 32:
          this.paid_curr_food = (int) fieldValue;
          break;
        case 33:
          this.paid_curr_wood = (int) fieldValue;
          break;
        case 34:
          this.paid_curr_stone = (int) fieldValue;
          break;
        case 35:
          this.paid_curr_iron = (int) fieldValue;
          break;
        case 36:
          this.paid_curr_freegold = (int) fieldValue;
          break;
        case 37:
          this.paid_curr_paidgold = (int) fieldValue;
          break;
        case 38:
          // Last schema position. A new field appended to the schema would take position 39 here,
          // in Get, and in the default branch's range.
          this.paid_item = (Dictionary<string, int>) fieldValue;
          break;
        default:
          throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
      }
    }

    /// <summary>
    /// Output begins with whatever CommonDataToString returns for the shared fields and ends with
    /// CommonCostDataToString's text. The research fields appear in between, in schema order. Null
    /// strings and null nullables format as empty, so an unset seconds_rushed prints
    /// "seconds_rushed=[]".
    /// </summary>
    public override string ToString()
    {
      StringBuilder result = new StringBuilder();

      result.Append(AnalyticEventUtils.CommonDataToString(this));
      result.AppendFormat("research_iid=[{0}]\n", research_iid);
      // research_defname, research_rank and research_start_time use a "name", newline, value
      // layout instead of the "name=[value]" layout used for the other research fields.
      result.AppendFormat("research_defname\n{0}\n", research_defname);
      result.AppendFormat("research_rank\n{0}\n", research_rank);
      result.AppendFormat("research_category=[{0}]\n", research_category);
      result.AppendFormat("research_new_value=[{0}]\n", research_new_value);
      result.AppendFormat("research_start_time\n{0}\n", research_start_time);
      result.AppendFormat("research_finish_time=[{0}]\n", research_finish_time);
      result.AppendFormat("seconds_rushed=[{0}]\n", seconds_rushed);
      // The map is passed to GameShared.DictionaryExtensions.Stringify with explicit type
      // arguments; its text goes between the brackets.
      result.AppendFormat("research_boosts=[{0}]\n", GameShared.DictionaryExtensions.Stringify<string, float>(research_boosts));
      result.Append(AnalyticEventUtils.CommonCostDataToString(this));

      return result.ToString();
    }
  }
}
