/*
 * Holds one analytics record whose layout is fixed by the Avro schema parsed into _SCHEMA. It has
 * seventeen common player and client fields, user_id through EventName, followed by five fields
 * about a message: content_key, msg_type, category, created_ts and was_unread. Avro's specific
 * reader and writer move data through Get and Put by zero-based field position, so the switch
 * cases must follow the field order of the schema string exactly. The typed properties pass values
 * straight to private fields without checks. ToString calls AnalyticEventUtils.CommonDataToString
 * for the shared fields and then appends the message fields.
 */
using Avro;
using Avro.Specific;

namespace GameClient {

  public class ReadMessageEvent : ISpecificRecord, IAnalyticEvent, ICommonEventData{
    /// <summary>
    /// Parsed once, when the class is first used, and then shared by all instances through the
    /// Schema property. If the JSON failed to parse, the type initializer would throw and no
    /// instance could be created. Adding, removing or reordering a field here also requires
    /// matching changes to the private fields, properties, Get and Put, or positions will map to
    /// the wrong members.
    /// </summary>
    public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"ReadMessageEvent\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"user_id\",\"type\":\"string\"},{\"name\":\"client_timestamp\",\"type\":\"long\",\"logicalType\":\"timestamp-millis\"},{\"name\":\"keep_level\",\"type\":\"int\"},{\"name\":\"lord_level\",\"type\":\"int\"},{\"name\":\"player_power\",\"type\":\"long\"},{\"name\":\"player_vip_level\",\"type\":\"int\"},{\"name\":\"vip_active\",\"type\":\"boolean\"},{\"name\":\"loc_x\",\"type\":\"int\"},{\"name\":\"loc_y\",\"type\":\"int\"},{\"name\":\"loc_k\",\"type\":\"long\"},{\"name\":\"leige_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"allegiance_id\",\"type\":[\"null\",\"string\"]},{\"name\":\"dedupe_index\",\"type\":\"int\"},{\"name\":\"sop_name\",\"type\":\"string\"},{\"name\":\"data_version\",\"type\":\"string\"},{\"name\":\"build_version\",\"type\":\"string\"},{\"name\":\"EventName\",\"type\":\"string\"},{\"name\":\"content_key\",\"type\":\"string\"},{\"name\":\"msg_type\",\"type\":\"string\"},{\"name\":\"category\",\"type\":\"string\"},{\"name\":\"created_ts\",\"type\":[\"long\",\"null\"]},{\"name\":\"was_unread\",\"type\":\"boolean\"}]}");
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
    /// Together with _allegiance_id, this backs a ["null","string"] union in the schema, so null is
    /// a legal value and is written as the null branch.
    /// </summary>
    private string _leige_id;
    private string _allegiance_id;
    private int _dedupe_index;
    private string _sop_name;
    private string _data_version;
    private string _build_version;
    private string _EventName;
    private string _content_key;
    private string _msg_type;
    private string _category;
    /// <summary>
    /// Nullable because the schema types this field as the union ["long","null"]. Unlike the id
    /// unions above, null is the second branch here, so a missing timestamp round-trips as null
    /// rather than as 0.
    /// </summary>
    private long? _created_ts;
    private bool _was_unread;

    /// <summary>
    /// ISpecificRecord requires this property. It returns the shared static schema, so every record
    /// of this class reports the same schema object unless a subclass overrides the property.
    /// </summary>
    public virtual Schema Schema
    {
      get
      {
        return ReadMessageEvent._SCHEMA;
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

    public string content_key
    {
      get
      {
        return this._content_key;
      }
      set
      {
        this._content_key = value;
      }
    }

    public string msg_type
    {
      get
      {
        return this._msg_type;
      }
      set
      {
        this._msg_type = value;
      }
    }

    public string category
    {
      get
      {
        return this._category;
      }
      set
      {
        this._category = value;
      }
    }

    public long? created_ts
    {
      get
      {
        return this._created_ts;
      }
      set
      {
        this._created_ts = value;
      }
    }

    public bool was_unread
    {
      get
      {
        return this._was_unread;
      }
      set
      {
        this._was_unread = value;
      }
    }

    /// <summary>
    /// Returns the value at a schema position, boxed when it is a value type. For example, fieldPos
    /// 2 yields keep_level as a boxed int, and fieldPos 20 yields null when created_ts has no
    /// value. Any position outside 0 to 21 throws AvroRuntimeException with the index in its
    /// message.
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
          return this.content_key;
        case 18:
          return this.msg_type;
        case 19:
          return this.category;
        case 20:
          return this.created_ts;
        case 21:
          return this.was_unread;
        default:
          throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
      }
    }

    /// <summary>
    /// Stores a boxed value at a schema position. Each cast is either an unboxing or a reference
    /// cast that needs the exact type. A boxed long at position 2 throws InvalidCastException
    /// instead of narrowing, and a null at a value-type position such as 1 or 21 throws. Null is
    /// accepted only at the string positions (0, 10, 11, 13 to 19) and at 20.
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
          this.content_key = (string) fieldValue;
          break;
        case 18:
          this.msg_type = (string) fieldValue;
          break;
        case 19:
          this.category = (string) fieldValue;
          break;
        case 20:
          // Unboxing to long? turns a null object into a null value and a boxed long into that
          // value. A boxed int here would still throw InvalidCastException.
          this.created_ts = (long?) fieldValue;
          break;
        case 21:
          this.was_unread = (bool) fieldValue;
          break;
        default:
          throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
      }
    }

    /// <summary>
    /// The shared fields are formatted by CommonDataToString; only the message fields are written
    /// here. string.Format renders a null string or a null created_ts as empty, giving for example
    /// "created_ts=[]". AppendLine adds Environment.NewLine after the "\n" already in each format
    /// string, so each message field is followed by two line breaks.
    /// </summary>
    public override string ToString()
    {
      System.Text.StringBuilder result = new System.Text.StringBuilder();
      result.Append(AnalyticEventUtils.CommonDataToString(this));
      result.AppendLine(string.Format("content_key=[{0}]\n", content_key));
      result.AppendLine(string.Format("msg_type=[{0}]\n", msg_type));
      result.AppendLine(string.Format("category=[{0}]\n", category));
      result.AppendLine(string.Format("created_ts=[{0}]\n", created_ts));
      result.AppendLine(string.Format("was_unread=[{0}]\n", was_unread));

      return result.ToString();
    }
  }
}
