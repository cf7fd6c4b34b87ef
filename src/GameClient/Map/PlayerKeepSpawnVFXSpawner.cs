/*
 * Spawns the keep effect at map objects added in an update by handing the base class the Added
 * list.
 */
using GameClient;
using GameShared.Map;
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.Map
{
    public class PlayerKeepSpawnVFXSpawner : PlayerKeepVFXSpawner
    {
		protected override IEnumerable<IMapObject> GetRelevantObjects(MapObjectsUpdatedEventArgs changedObjects)
		{
			return changedObjects.Added;
		}
	}
}
