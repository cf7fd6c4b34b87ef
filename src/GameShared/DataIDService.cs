using System;
using System.Collections.Generic;
using Turbine;


namespace GameShared
{
	/// <summary>
	/// Loads and does lookups of Data IDs.  Make sure the datafields load is complete before using this.
	/// </summary>
	public class DataIDService : DisposableObject
	{
		/// <summary>
		/// Set by the most recent constructor and cleared on dispose, so only one instance is
		/// reachable at a time.
		/// </summary>
		static public DataIDService Current { get; set; }

		Dictionary<long, DataID> m_reverseLookupTable = new Dictionary<long, DataID>();
		private object lockObj = new object();

		public DataIDService()
		{
			Current = this;
		}

		protected override void OnDisposed()
		{
			Current = null;
			base.OnDisposed();
		}

		internal void RegisterDataID(DataID dataID)
		{
			lock (lockObj)
			{
				DataID currentID;
				if (m_reverseLookupTable.TryGetValue(dataID.ID, out currentID))
				{
					// An anonymous registration never replaces an existing entry, named or not.
					if (dataID.Name == null)
						return;

					if (currentID.Name != null)
					{
						// Names compare case-insensitively, matching the lower-casing in GetID; a
						// different name with the same ID is a hash collision and throws.
						if (!currentID.Name.Equals(dataID.Name, System.StringComparison.OrdinalIgnoreCase))
						{
							// Don't switch, c# has an interesting optimization where its wrong.
							// tostring does not match name when the DataID() constructors are used.
							throw new Exception(string.Format("[{0}] and [{1}] hash to the same value! Please contact Engineering!", currentID.Name, dataID.Name
#pragma warning disable 612, 618
 ));
#pragma warning restore 612, 618
						}

						// No need to do anything.
						return;
					}
				}

				// Adds new IDs and upgrades an unnamed entry to a named one.
				m_reverseLookupTable[dataID.ID] = dataID;
			}
		}

		/// <summary>
		/// Get a DataID based on its ID.  All loaded data fields have their IDs populated.
		/// </summary>
		/// <param name="i_id"></param>
		/// <returns></returns>
		public DataID GetDataIDByID(long i_id)
		{
			lock(lockObj)
			{
				DataID id;
				if (m_reverseLookupTable.TryGetValue(i_id, out id))
				{
					return id;
				}
			}

			return DataID.Invalid;
		}

		public Dictionary<long, DataID>.KeyCollection GetAllDataIDs()
		{
			// Returns the live key collection without the lock, so it must not be enumerated while
			// other threads register IDs.
			return m_reverseLookupTable.Keys;
		}
	}
}
