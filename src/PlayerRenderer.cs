/*
 * Renders player keeps as pooled prefabs with terrain height, fade and three attached-object
 * steps. Before an object is processed, the owner's home level is looked up in the metadata cache
 * and stored by instance ID. GetKeepInfo later turns the stored level into keep data from the keep
 * table, and clean-up removes the entry.
 */
using System;
using System.Collections.Generic;
using GameClient;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using GameShared.Player;
using UnityEngine;
using Turbine;
using Turbine.Logging;
using Turbine.Logging.Unity;
using Turbine.Threading.Deferrable;

public class PlayerRenderer : InterruptibleMultiStepRenderer {
    private static readonly InterruptiblePooledRenderer.Settings playerSettings =
        new InterruptiblePooledRenderer.Settings(
            1,
            1.25f,
            850,
            150,
            2f,
            4000,
            7600,
            1f,
            19000,
            "player");

    private MapObjectMetadataCache metadataCache;
    private PlayerKeepTable keepTable;

    /// <summary>
    /// Keyed by map object instance ID; an entry exists only between PreProcess and CleanUp.
    /// </summary>
    private IDictionary<long, int> keepLevelByMapObject = new Dictionary<long, int>();

    private PlayerRenderer() : base(playerSettings) { }

    protected override GameObject CreatePoolingParent() {
        GameObject playerPool = new GameObject("Players");
        playerPool.transform.transform.SetParent(gameObject.transform);
        return playerPool;
    }

    protected override void Awake() {
        base.Awake();
        metadataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
        keepTable = StaticDataProvider.Get<PlayerKeepTable>();
    }

    protected override IList<IMapObjectRenderStep> InitSteps() {
        // The name indicator, fire effect and peace shield effect each come from their own shared
        // pool service.
        return new List<IMapObjectRenderStep> {
            new GetTerrainHeightStep(),
            new FadeStep(),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<NameIndicatorPool>()),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<FireVfxPool>()),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<PeaceShieldVfxPool>())
        };
    }

    private int GetKeepLevel(IMapObject mapObject) {
        // The map object must implement IOwnedMapNode, otherwise this cast throws. Missing owner
        // metadata throws KeyNotFoundException, and a missing home throws NullReferenceException.
        IOwnedMapNode ownedMapNode = (IOwnedMapNode)mapObject;

        PlayerMetadata playerMetadata;
        if(!metadataCache.TryGetOwnerMetadata(ownedMapNode, out playerMetadata))
            throw new KeyNotFoundException(string.Format("Error: No metadata found for player: {0}", mapObject));

        if(playerMetadata.Home == null)
            throw new NullReferenceException(string.Format("Error: No home found for player: {0}", mapObject));

        return playerMetadata.Home.Level;
    }

    private PlayerKeepInfo GetKeepInfo(IMapObject mapObject) {
        int outLevel;
        // Throws KeyNotFoundException when PreProcess has not stored a level for this instance, or
        // CleanUp has already removed it.
        if(!keepLevelByMapObject.TryGetValue(mapObject.InstanceID, out outLevel))
            throw new KeyNotFoundException(string.Format("Error: Keep level not stored: {0}", mapObject));

        return keepTable.GetKeepForLevel(outLevel);
    }

    protected override void PreProcess(IMapObject mapObject) {
        // An exception from GetKeepLevel propagates before anything is stored; processing the same
        // instance again overwrites its level.
        keepLevelByMapObject[mapObject.InstanceID] = GetKeepLevel(mapObject);
    }

    protected override void CleanUp(IMapObject mapObject, GameObject loadedObject) {
        keepLevelByMapObject.Remove(mapObject.InstanceID);
        base.CleanUp(mapObject, loadedObject);
    }
}
