using System;
using System.Text;
using Avro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using System.Diagnostics;
using System.Text.RegularExpressions;


namespace GameShared
{
	/// <summary>
	/// A value type keyed only by ID: equality, hashing and both comparison operators ignore Name,
	/// so two DataIDs with the same ID but different names compare equal.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[JsonConverter(typeof(DataIDJsonConverter))]
	public struct DataID : IEquatable<DataID>
	{
		/// <summary>
		/// Never assigned, so it holds the default struct with ID 0 and a null Name; IsValid treats
		/// any ID equal to this as invalid.
		/// </summary>
		static public DataID Invalid;

		/// <summary>
		/// Get the ID for a name without creating a <see cref="DataID"/>.
		/// </summary>
		/// <param name="name">Name being converted</param>
		/// <returns>ID of the name</returns>
		static public long GetID(string name)
		{
			// Lower-casing first makes the ID case-insensitive, so "XP" and "xp" give the same
			// 64-bit fingerprint; a null name throws here.
			return System.Buffers.Binary.BinaryPrimitives.ReadInt64LittleEndian(Avro.SchemaNormalization.Fingerprint("CRC-64-AVRO", Encoding.UTF8.GetBytes(name.ToLowerInvariant())));
		}

		/// <summary>
		/// Get the <see cref="DataID"/> with that specific name, creating it if not found.
		/// </summary>
		/// <remarks>
		/// This attempts to find the existing <see cref="DataID"/> before creating an anonymous one.
		/// </remarks>
		/// <param name="name">Name of the <see cref="DataID"/></param>
		/// <returns>Returns the <see cref="DataID"/> with that name.</returns>
		static public DataID GetOrCreate(string name)
		{
			try
			{
				long idOfName = GetID(name);
				// Throws if DataIDService.Current is null; the catch below then falls back to a
				// fresh DataID.
				DataID dataids = DataIDService.Current.GetDataIDByID(idOfName);
				
				if (dataids.IsValid())
				{
					// A registered entry without a name is replaced by a named one, whose
					// constructor also registers the name against the ID.
					if (dataids.Name == null)
						return new DataID(idOfName, name);

					return dataids;
				}
				else
					return new DataID(idOfName, name);
			}
			catch
			{
				// We are potentially in a deadlock situation here.
				// So just return something.
				return new DataID(name);
			}
		}

		/// <summary>
		/// Get the <see cref="DataID"/> for that specific ID, creating it if not found.
		/// </summary>
		/// <remarks>
		/// This is the same as the ID based constructor except it attempts to find to find the existing <see cref="DataID"/> before creating an anonymous one.
		/// </remarks>
		/// <param name="id">ID of the name</param>
		/// <returns>Returns the <see cref="DataID"/> with that id</returns>
		static public DataID GetOrCreate(long id)
		{
			try
			{
				DataID dataids = DataIDService.Current.GetDataIDByID(id);

				if (dataids.IsValid())
					return dataids;
			}
			catch
			{}

			// Reached when the lookup finds nothing or throws, giving a DataID with no name.
			return new DataID(id);
		}

		/// <summary>
		/// Used in part () for JSON conversion.
		/// </summary>
		/// <value>The ID.</value>
		[JsonProperty]
		public long ID { get; }
		/// <summary>
		/// Used in part () for JSON conversion.
		/// </summary>
		/// <value>The name of the value used to generate the ID via our hashing algorithm.</value>
		[JsonProperty]
		public string Name { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataID"/> struct.
		/// </summary>
		/// <param name="id">ID of a DataID, coming from JSON.NET our items upon deserialization.</param>
		/// <param name="name">Name of the <see cref="DataID"/></param>
		public DataID(long id, string name)
		{
			ID = id;
			// An empty name is stored as null so it is treated the same as an anonymous ID and
			// never overwrites a registered name.
			Name = name == string.Empty ? null : StringLookup.Current.GetString(name);

			// Compiled only in DEBUG builds, so release builds accept a name that does not hash to
			// the ID.
			CheckConsistency();

			// Registration is skipped when no service exists, so DataIDs built before the service
			// is created are not in its table.
			if (DataIDService.Current != null)
				DataIDService.Current.RegisterDataID(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataID"/> struct using the supplied name to generate the ID.
		/// </summary>
		/// <param name="name">Name of the <see cref="DataID"/></param>
		public DataID(string name) : this(GetID(name), name)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataID"/> struct using the supplied ID and no name.
		/// </summary>
		/// <param name="id">ID of the DataID</param>
		public DataID(long id) : this(id, null) {}

		/// <summary>
		/// Missing "ID" or "Name" keys give 0 and null, so an object with no ID yields an invalid
		/// DataID.
		/// </summary>
		public DataID(JObject jsonObj) : this(jsonObj.Value<long>("ID"), jsonObj.Value<string>("Name")) {}

		[Conditional("DEBUG")]
		private void CheckConsistency()
		{
			if (!string.IsNullOrEmpty(Name))
			{
				long id = GetID(Name);

				Turbine.Guard.State.IsTrue(ID == id,
#pragma warning disable 612, 618
										string.Format("Name [{0}] doesn't map to ID [{1}]. It encodes to [{2}] instead.", Name, ID, id)
#pragma warning restore 612, 618
										);
			}
		}

		/// <summary>
		/// Lets a DataID be passed wherever a long is expected; the name is dropped.
		/// </summary>
		public static implicit operator long(DataID did)
		{
			return did.ID;
		}

		public static bool operator ==(DataID lhs, DataID rhs)
		{
			return lhs.ID == rhs.ID;
		}

		public static bool operator !=(DataID lhs, DataID rhs)
		{
			return lhs.ID != rhs.ID;
		}



		public static bool operator ==(DataID lhs, long rhs)
		{
			return lhs.ID == rhs;
		}

		public static bool operator !=(DataID lhs, long rhs)
		{
			return lhs.ID != rhs;
		}

		public override bool Equals(object i_obj)
		{
			return i_obj is DataID && ((DataID)i_obj).ID == ID;
		}

		public bool Equals(DataID other)
		{
			return ID == other.ID;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public bool IsValid()
		{
			return (ID != Invalid.ID);
		}

		public override string ToString()
		{
			return string.Format("ID [{0}] Name [{1}]", ID, Name);
		}

		private static readonly Regex m_rgx = new Regex(@"ID \[([^\]]*)\] Name \[([^\]]*)\]");
		/// <summary>
		/// Accepts either a bare integer or the exact ToString form "ID [5] Name [x]"; anything
		/// else throws.
		/// </summary>
		static public explicit operator DataID(string source)
		{
			long id = 0;
			if (long.TryParse(source, out id))
				return new DataID(id);
			else
			{
				// A name containing ']' cannot round-trip through ToString because the pattern
				// stops at the first bracket.
				Match match = m_rgx.Match(source);
				if (match.Success)
				{
					if (long.TryParse(match.Groups[1].Value, out id))
						return new DataID(id, match.Groups[2].Value);
					else
						throw new Exception(String.Format("Unable to convert [{0}] to a DataID. [{1}] can't be parsed as a 64-bit integer.", source, match.Groups[1].Value));
				}
				else
					throw new Exception(String.Format("Unable to convert [{0}] to a DataID", source));
			}
		}
	}
}
