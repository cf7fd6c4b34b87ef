/*
 * Links a property ID either to a fixed value or to a progression, and resolves both through
 * lazily cached lookups into the static property and progression tables. When a value is
 * requested, a nonzero Value always wins over the progression, so only entries with a zero value
 * consult the progression.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class PropertyModderEntry
	{
		#region Properties

		[JsonProperty]
		public DataID Property { get; set; }

		[JsonProperty]
                [JsonConverter(typeof(ToStringConverter<double>))]
                public double Value { get; private set; }

                [JsonProperty]
                public DataID Progression { get; set; }

                #endregion Properties
		#region Fields

		/// <summary>
		/// Filled on the first PropertyInstance read; later reads reuse it without another table
		/// lookup.
		/// </summary>
		protected Property m_propertyInstance;
		protected IProgression m_progressionInstance;

		#endregion Fields

		#region Constructors

		public PropertyModderEntry()
		{
			
		}

		public PropertyModderEntry(DataID property, DataID progression)
		{
			Property = property;
			Progression = progression;
		}
		
		public PropertyModderEntry(DataID property, double value)
		{
			Property = property;
			Value = value;
		}
		
		#endregion Constructors

		#region Public methods

                public Property PropertyInstance
                {
			get
			{
				if (m_propertyInstance == null)
				{
					PropertyTable propertyTable = StaticDataProvider.Get<PropertyTable>();
					m_propertyInstance = propertyTable.Get((long)Property);
				}
				return m_propertyInstance;
			}
                }
                
                protected IProgression ProgressionInstance
                {
			get
			{
				if (m_progressionInstance == null)
				{
					ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
					m_progressionInstance = progressionTable.Get(Progression);
				}
				return m_progressionInstance;
			}
                }

                public double GetDoubleProgressionValue(long inputValue)
		{
			// Zero doubles as unset, so an entry built with an explicit value of 0 falls through
			// to the progression.
			if (Value != 0)
			{
				return Value;
			}

			return ProgressionInstance.GetValue<double>(inputValue);
		}
		
                public long GetLongProgressionValue(long inputValue)
		{
			if (Value != 0)
			{
				// The cast truncates toward zero, so a fixed value of 2.9 yields 2.
				return (long)Value;
			}	
			return ProgressionInstance.GetValue<long>(inputValue);
		}		

		public T GetProgressionMaxValue<T>()
		{
			return ProgressionInstance.GetMaxValue<T>();
		}

		#endregion Public methods
	}
}
