/*
 * Renders NPC monsters as pooled prefabs chosen from the monster table, running terrain height,
 * fade-or-defeat, level indicator and orientation steps on each. It also keeps a map from instance
 * ID to loaded GameObject, filled when an object is attached and cleared on clean-up, so
 * TryGetNPCByID can find the Monster component of a rendered NPC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClient;
using GameClient.Map;
using GameShared;
using Turbine;
using Turbine.Logging.Unity;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared.Map;
using GameShared.Combat;

public class NpcRenderer : InterruptibleMultiStepRenderer {
    private static readonly InterruptiblePooledRenderer.Settings npcSettings =
        new InterruptiblePooledRenderer.Settings(
            1,
            1.25f,
            800,
            150,
            2f,
            3000,
            7501,
            1f,
            18500,
            "npc");

    private MonstersTable monsterTable;
    IDictionary<long, GameObject> iidToGameObj = new Dictionary<long, GameObject>();

    private NpcRenderer() : base(npcSettings) { }

    /// <summary>
    /// The pool parent is created as a child of this renderer's GameObject.
    /// </summary>
    protected override GameObject CreatePoolingParent() {
        GameObject npcPoolGameobject = new GameObject("NPC Pool");
        npcPoolGameobject.transform.transform.SetParent(gameObject.transform);
        return npcPoolGameobject;
    }

    protected override void Awake() {
        base.Awake();
        monsterTable = StaticDataProvider.Get<MonstersTable>();

    }

    /// <summary>
    /// The steps are listed in this order; the level indicator comes from the shared
    /// LevelIndicatorPool service.
    /// </summary>
    protected override IList<IMapObjectRenderStep> InitSteps() {
        return new List<IMapObjectRenderStep> {
            new GetTerrainHeightStep(),
            new MonsterFadeAndAnimateStep(),
            new AttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<LevelIndicatorPool>()),
            new SetPawnOrientationStep()
        };
    }

    /// <summary>
    /// Returns false for an untracked ID and for an object without a Monster component.
    /// </summary>
    public bool TryGetNPCByID(long nodeID, out Monster monster) {
        GameObject outGameObj;
        bool isValid = iidToGameObj.TryGetValue(nodeID, out outGameObj);
        if(!isValid) {
            monster = null;
            return false;
        }
        monster = outGameObj.GetComponent<Monster>();
        return monster != null;
    }

    protected override string GetPrefabName(IMapObject mapObject) {
        PvEMonsterDef monsterDef;
        // An unknown monster type throws KeyNotFoundException rather than falling back.
        if(!monsterTable.TryGet(mapObject.TypeID, out monsterDef)) {
            throw new KeyNotFoundException(string.Format("Monster static data not found for {0}", mapObject.TypeID.Name));
        }

        return monsterDef.Sprite;
    }

    protected override IPromise<GameObject> LoadFallbackPrefabDeferred() {
        // The reserved fallback monster's sprite is used as both asset and bundle name. If that
        // lookup throws, the exception is logged and the base class's generic fallback prefab is
        // loaded instead.
        try {
            var serverDef = monsterTable.Get(ReservedDataID.FallbackMonster);

            return assetCache.LoadAssetDeferred(serverDef.Sprite, serverDef.Sprite);
        }
        catch(Exception ex) {
            Log.Error("Failed to load fallback prefab {0}\n{1}", ReservedDataID.FallbackMonster.Name, ex);
            return base.LoadFallbackPrefabDeferred();
        }
    }

    protected override void AttachLoadedObject(IMapObject mapObject, GameObject loadedObject, int priority) {
        // The object must be stored before TryGetNPCByID, which reads this map; a repeated
        // instance ID replaces the earlier GameObject.
        iidToGameObj[mapObject.InstanceID] = loadedObject;

        Monster npc;
        if(TryGetNPCByID(mapObject.InstanceID, out npc)) {
            npc.MapObject = mapObject;
        }

        base.AttachLoadedObject(mapObject, loadedObject, priority);
    }

    protected override void CleanUp(IMapObject mapObject, GameObject loadedObject) {
        iidToGameObj.Remove(mapObject.InstanceID);
        base.CleanUp(mapObject, loadedObject);
    }
}
