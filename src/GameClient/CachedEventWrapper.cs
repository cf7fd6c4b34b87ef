using System;
using Avro;
using Avro.Specific;

namespace GameClient
{
	/// <summary>
	/// Holds one event that was already serialized to bytes, together with the fingerprint needed
	/// to pick its deserializer. The wrapper can be cached and uploaded without knowing the event's
	/// type.
	/// </summary>
	public class CachedEventWrapper : ISpecificRecord
	{
		private string _Id;
		private long _Fingerprint;
		private string _Name;
		private byte[] _Data;

        /// <summary>
        /// Main constructor for the CachedEventWrapper
        /// </summary>
        /// <param name="fingerprint">The fingerprint of the Event object. The fingerprint makes sure we find the correct deserializer</param>
        /// <param name="name">The name of the object type, just for debugging</param>
        /// <param name="data">The serialized Event object, as a byte[]</param>
        public CachedEventWrapper(long fingerprint, string name, byte[] data)
            : this(fingerprint, name, data, (SafeGuid)System.Guid.NewGuid())
        {
        }
			
        /// <summary>
        /// Constructor for the CachedEventWrapper
        /// </summary>
        /// <param name="fingerprint">The fingerprint of the Event object. The fingerprint makes sure we find the correct deserializer</param>
        /// <param name="name">The name of the object type, just for debugging</param>
        /// <param name="data">The serialized Event object, as a byte[]</param>
        /// <param name="eventId">This event will be assigned the suppied guid</param>
        public CachedEventWrapper(long fingerprint, string name, byte[] data, SafeGuid eventId)
        {
            // The "N" format writes the guid as 32 hex digits with no hyphens. The Guid property
            // parses the same form back from Id.
            this.Id = eventId.ToString("N");
            this.Name = name;
            this.Data = data;
            this.Fingerprint = fingerprint;
        }

        /// <summary>
        /// Parameterless constructor for use when Put fills the fields. Every field stays null or 0
        /// until then.
        /// </summary>
        public CachedEventWrapper()
        {
        }

	/// <summary>
	/// Positions 0 to 3 here must match the cases in Get and Put.
	/// </summary>
	public static Schema _SCHEMA = Avro.Schema.Parse("{\"type\":\"record\",\"name\":\"CachedEventWrapper\",\"namespace\":\"GameClient\",\"fields\":[{\"name\":\"Id\",\"type\":\"string\"},{\"name\":\"Fingerprint\",\"type\":\"long\"},{\"name\":\"Name\",\"type\":\"string\"},{\"name\":\"Data\",\"type\":\"bytes\"}]}");
		public virtual Schema Schema
		{
			get
			{
				return CachedEventWrapper._SCHEMA;
			}
		}
		public string Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				this._Id = value;
			}
		}
		public long Fingerprint
		{
			get
			{
				return this._Fingerprint;
			}
			set
			{
				this._Fingerprint = value;
			}
		}
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				this._Name = value;
			}
		}
		public byte[] Data
		{
			get
			{
				return this._Data;
			}
			set
			{
				this._Data = value;
			}
		}
		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return this.Id;
			case 1: return this.Fingerprint;
			case 2: return this.Name;
			case 3: return this.Data;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: this.Id = (string)fieldValue; break;
			case 1: this.Fingerprint = (long)fieldValue; break;
			case 2: this.Name = (string)fieldValue; break;
			case 3: this.Data = (byte[])fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			};
		}

        /// <summary>
        /// Builds a new SafeGuid from Id on every read. Setting it rewrites Id in the same "N"
        /// format the constructor uses.
        /// </summary>
        public SafeGuid Guid
        {
            get { return new SafeGuid(this.Id); }
            set{ this.Id = value.ToString("N"); }
        }
	}
}
