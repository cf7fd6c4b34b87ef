/*
 * Holds static data tables keyed by the type they were registered under, with both typed and
 * untyped lookups.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	public class StaticDataSet
	{
		public IDictionary<System.Type, IStaticDataTable> Tables {
			get {
				return m_tables;
			}
		}

		/// <summary>
		/// Registers under the compile-time T, not the runtime type of table, so a table passed as
		/// its base type is keyed by that base type.
		/// </summary>
		public void AddTable<T>(T table) where T:IStaticDataTable {
			AddTable(table, typeof(T));
		}

		public void AddTable(IStaticDataTable table, System.Type t){
			// Dictionary.Add throws if a table for t is already present.
			m_tables.Add(t,table);
		}

		public T Get<T>() where T : IStaticDataTable {
			return (T) Get(typeof(T));
	 	}

		public IStaticDataTable Get(System.Type t){
			IStaticDataTable table;
			if(m_tables.TryGetValue(t, out table)){
				return table;
			}
			// Get throws on a missing type, while TryGet reports a missing type through its return
			// value.
			throw new KeyNotFoundException(string.Format("Unable to find static data table for type [{0}]",t));
		}

		public bool TryGet(System.Type t, out IStaticDataTable table){
			return m_tables.TryGetValue(t,out table);
		}

		private readonly Dictionary<System.Type, IStaticDataTable> m_tables = new Dictionary<System.Type, IStaticDataTable>();
	}

	public class StaticDataVersion
	{
		public string Name { get; set; }
		public static StaticDataVersion Default = new StaticDataVersion (); 
	}
}
