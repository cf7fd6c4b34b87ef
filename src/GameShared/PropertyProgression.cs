using System;

using Newtonsoft.Json;

namespace GameShared
{
	/// <summary>
	/// Defines how progression information is tied to a property
	/// </summary>
	[JsonObject( MemberSerialization.OptIn )]
	public class PropertyProgression
	{
		/// <summary>
		/// The ID of the property this is to apply to
		/// </summary>
		[JsonProperty]
		public DataID Property { get; set; }

		/// <summary>
		/// The ID of the Progression Table to apply to this property
		/// </summary>
		[JsonProperty]
		public DataID Progression { get; set; }

		/// <summary>
		/// Cached property instance based on Property
		/// </summary>
		protected Property m_propertyInstance;

		/// <summary>
		/// Gets the property instance of this modifier. This should be the instance
		/// referenced by the PropertyID in this modifier 
		/// </summary>
		public Property PropertyInstance
		{
			get
			{
				// A lookup that returns null leaves the cache empty, so each later get repeats the
				// lookup.
				if (m_propertyInstance == null)
				{
					PropertyTable propTable = StaticDataProvider.Get<PropertyTable>();
					m_propertyInstance = propTable.Get((long)Property);
				}
				return m_propertyInstance;
			}
		}

		/// <summary>
		/// Cached progression instance based on Progression table
		/// </summary>
		protected IProgression m_progressionInstance;

		/// <summary>
		/// Gets the progression instance of this modifier. This should be the instance
		/// reference by the ProgressionID in this modifier
		/// </summary>
		public IProgression ProgressionInstance
		{
			get
			{
				if (m_progressionInstance == null)
				{
					ProgressionTable ProgTable = StaticDataProvider.Get<ProgressionTable>();
					m_progressionInstance = ProgTable.Get(Progression);
				}
				return m_progressionInstance;
			}
		}

		/// <summary>
		/// Gets the value defined at the input value in this progression instance.
		/// See IProgression.GetValue().
		/// </summary>
		public T GetProgressionValue<T>(Int64 inputValue)
		{
			// Loads and caches the progression on first use.
			return ProgressionInstance.GetValue<T>(inputValue);
		}

		/// <summary>
		/// Gets the value defined at the max input value defined in this progression instance.
		/// See IProgression.GetMaxValue()
		/// </summary>
		public T GetProgressionMaxValue<T>()
		{
			return ProgressionInstance.GetMaxValue<T>();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyProgression(DataID property, DataID progression)
		{
			Property = property;
			Progression = progression;
		}

		/// <summary>
		/// Compare one PropertyProgression to another
		/// </summary>
		public override bool Equals(object i_obj)
		{
			PropertyProgression i_propProg;
			// A derived type passes the is check, so a subclass instance can compare equal to a
			// base instance.
			if (i_obj == null || !(i_obj is PropertyProgression))
			{
				return false;
			}
			i_propProg = (PropertyProgression)i_obj;
			// Property is compared with Equals while Progression uses ==, so the two follow
			// whatever each operator defines for DataID.
			return (this.Property.Equals(i_propProg.Property) && Progression == i_propProg.Progression);
		}

		/// <summary>
		/// Calculates the hash code for the PropertyProgression.  
		/// </summary>
		/// <remarks>
		/// Uses the Property as the hash code as they are unique IDs. We don't need
		/// to include the Progression as well.
		/// </remarks>
		/// <returns>Hashcode for the dictionary key.</returns>
		public override int GetHashCode()
		{
			// Equal objects share a Property, so hashing on it alone stays consistent with Equals;
			// entries with the same Property but different progressions share a bucket.
			return this.Property.GetHashCode();
		}
	}

}
