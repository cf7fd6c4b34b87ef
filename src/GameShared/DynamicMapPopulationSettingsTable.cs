/*
 * Lists the IDs of every population-settings row and can filter them down to the enabled ones. An
 * ID found in the monsters table, or failing that in the resources table, is kept only if that
 * entry is enabled. Any other ID is kept unconditionally.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class DynamicMapPopulationSettingsTable : StaticDataObjectTable<DynamicMapPopulationSettings>
	{
		public IEnumerable<DataID> GetObjects()
		{
			return Objects.Keys.Select(x => DataIDService.Current.GetDataIDByID(x));
		}

		public IEnumerable<DataID> GetEnabledObjects()
		{
			List<DataID> enabledDIDs = new List<DataID>();

			MonstersTable monsterTable = StaticDataProvider.Get<MonstersTable>();
			ResourcesSharedDataTable resourceTable = StaticDataProvider.Get<ResourcesSharedDataTable>();

			foreach(long id in Objects.Keys)
			{
				DataID did = DataIDService.Current.GetDataIDByID(id);

				// The monster lookup wins; the resource table is consulted only when the ID is not
				// a monster.
				if(monsterTable.TryGet(did, out GameShared.Combat.PvEMonsterDef monster))
				{
					if (monster.Enabled)
						enabledDIDs.Add(did);
				}
				else if(resourceTable.TryGet(did, out var resource))
				{
					if (resource.Enabled)
						enabledDIDs.Add(did);
				}
				else
					enabledDIDs.Add(did);
			}
			return enabledDIDs;
		}
	}
}
