/*
 * Works out which unit tiles of a map footprint can receive a teleport, and tracks whether
 * teleport mode is on. CheckCanTeleportToLocation splits the footprint into 1×1 tiles, all
 * starting as valid. It asynchronously fetches terrain objects in the area and invalidates tiles
 * whose terrain rejects the location. Then, on the Unity task scheduler, it invalidates tiles
 * overlapped by any loaded object on a dynamic layer. Switching the mode on moves the current map
 * selection into TeleportLocation, clears the selection and raises
 * OnAdvancedTeleportModeActiveChanged.
 */
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using System.Collections.Generic;
using MapCoord = GameShared.Map.MapCoord;

namespace GameClient.Map
{
	/// <summary>
	/// Describes one unit tile of a requested footprint and whether that tile can currently be
	/// teleported to.
	/// </summary>
	public class TeleportTileInfo
	{
		public MapRect rect;
		public bool isValidForTeleport;
	}

    /// <summary>
    /// Despite the name, no longer "Advanced". It's basic now
    /// </summary>
    [Service]
    public class AdvancedTeleportModel : NotificationObject
	{
		ILogger log;
		IUnityTaskScheduler scheduler;

		CombatMapModel combatMapModel;

		NodeTypeLookupService nodeTypeLookupService;

		public AdvancedTeleportModel(CombatMapModel combatMapModel, NodeTypeLookupService nodeTypeLookupService)
		{
			log = LogManager.GetLogger<AdvancedTeleportModel>();
			scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

			this.combatMapModel = combatMapModel;
			this.nodeTypeLookupService = nodeTypeLookupService;
		}

		private bool advancedTeleportModeActive = false;
		public event System.Action<bool> OnAdvancedTeleportModeActiveChanged;
		public bool AdvancedTeleportModeActive
		{
			get { return advancedTeleportModeActive; }
			set
			{
				// The selection handoff and the event run only when the value actually changes, so
				// setting the same value twice does nothing.
				if(SetProperty(ref advancedTeleportModeActive, value))
				{
					var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
					if (advancedTeleportModeActive)
					{
						// When nothing is selected, TeleportLocation keeps its previous value.
						if (mapSelectionModel.SelectedMapCoord != null)
						{
							TeleportLocation = mapSelectionModel.SelectedMapCoord.Value;
							mapSelectionModel.ClearSelection();
						}
					}

					if (OnAdvancedTeleportModeActiveChanged != null)
						OnAdvancedTeleportModeActiveChanged(AdvancedTeleportModeActive);
				}
			}
		}

		private MapCoord teleportLocation;
		public MapCoord TeleportLocation
		{
			set { SetProperty(ref teleportLocation, value); }
			get { return teleportLocation; }
		}

		public IPromise<List<TeleportTileInfo>> CheckCanTeleportToLocation(MapRect rect)
		{
			List<TeleportTileInfo> tileInfos = InitializeTeleportInfosForRect(rect);

			// Both validation steps run on the Unity scheduler. Any failure is logged and the
			// promise resolves to null, so callers must handle a null list rather than a rejected
			// promise.
			return ValidateTerrainForTeleport(tileInfos, rect)
				.Then(scheduler, tileInfos_ => ValidateDynamicLayersForTeleport(tileInfos_, rect))
				.Catch(ex =>
				{
					log.Error("Error Selecting map node: {0}", ex);
					return null;
				});
		}

        /// <summary>
        /// Flag any tiles as invalid from this TenantDefinition not allowing its children in this location.
        /// </summary>
		private IPromise<List<TeleportTileInfo>> ValidateTerrainForTeleport(List<TeleportTileInfo> tileInfos, MapRect teleportFootprint)
		{
            // look for any MapTile objects in the footprint
			return
			combatMapModel.LayeredMap.GetLayer(MapLayerType.Terrain).GetObjectsInAreaDeferred(teleportFootprint)
			.Then(scheduler, terrainObjects =>
				{
					// For each tile, only the first terrain object whose extents contain it
					// decides validity, and the break skips any later objects. A tile with no
					// containing terrain object stays valid.
					for (int i = 0; i < tileInfos.Count; ++i)
					{
						foreach (var mapObject in terrainObjects)
						{
                            // qualify that the object extents has any overlap with the tile
							if (!mapObject.Extents.Contains(tileInfos[i].rect, float.Epsilon))
								continue;

							if (!IsValidTerrain(mapObject, tileInfos[i].rect.Position))
							{
								tileInfos[i].isValidForTeleport = false;
							}
							break;
						}
					}
					return tileInfos;
				});
		}

		bool IsValidTerrain(IMapObject tile, MapCoord coord)
		{
			return nodeTypeLookupService.IsLocationValid(tile, coord);
		}

	    private List<TeleportTileInfo> ValidateDynamicLayersForTeleport(List<TeleportTileInfo> tileInfos, MapRect teleportFootprint)
	    {
	        var objectsInArea = new List<IMapObject>();
            // The probe is 1 − 2ε wide and placed at the tile minimum plus ε. For a tile at (4,7),
            // it covers x from 4+ε to 5−ε, so an object that only touches the edge at x = 5 does
            // not invalidate the tile.
            var rect = new MapRect(0 , 0, 1 - (2 * MapCoordUtils.Epsilon), 1 - (2 * MapCoordUtils.Epsilon)); //tiny inset to make sure we don't cannibalize our 4 neighbors
	        for (int i = 0; i < tileInfos.Count; i++)
	        {
	            // Tiles already rejected by the terrain step are not queried again.
	            if (!tileInfos[i].isValidForTeleport)
	                continue;

	            rect.X = tileInfos[i].rect.Min.x + MapCoordUtils.Epsilon;
	            rect.Y = tileInfos[i].rect.Min.y + MapCoordUtils.Epsilon;

	            // The first dynamic layer with any loaded object in the probe invalidates the
	            // tile, and the remaining layers are skipped. Only loaded objects are considered.
	            foreach (var layerType in MapUtils.DynamicLayers)
	            {
	                // The shared buffer is cleared before each query so the count reflects this
	                // layer alone.
	                objectsInArea.Clear();
	                var layer = combatMapModel.LayeredMap.GetLayer(layerType);

	                layer.GetLoadedObjectsInArea(rect, objectsInArea);

	                if (objectsInArea.Count > 0)
	                {
	                    tileInfos[i].isValidForTeleport = false;
	                    break;
	                }
	            }
	        }
	        return tileInfos;
	    }

	    private List<TeleportTileInfo> InitializeTeleportInfosForRect(MapRect rect)
		{
			List<TeleportTileInfo> tileInfos = new List<TeleportTileInfo>();
			// Tiles are built in row-major order: a 2×2 footprint at (10,20) yields (10,20),
			// (11,20), (10,21), (11,21). A zero width or height yields an empty list.
			for (int y = 0; y < rect.Height; y++)
			{
				for (int x = 0; x < rect.Width; x++)
				{
					var tileInfo = new TeleportTileInfo();
					tileInfo.rect = new MapRect(rect.X + x, rect.Y + y, 1, 1);
					tileInfo.isValidForTeleport = true;
					tileInfos.Add(tileInfo);
				}
			}
			return tileInfos;
		}

	}
}
