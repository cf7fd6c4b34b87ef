/*
 * Renders points of interest as pooled prefabs, picking each prefab from the seat-of-power table.
 * Seats of power also get their name, fire and allegiance-shield attachments. This layer has no
 * fade step.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using UnityEngine;
using Turbine.Logging.Unity;
using GameShared.Map;
using GameClient.Map;
using Turbine;

public class PoiRenderer : InterruptibleMultiStepRenderer {
    private static readonly InterruptiblePooledRenderer.Settings poiSettings =
        new InterruptiblePooledRenderer.Settings(
            1,
            1.1f,
            100,
            100,
            2f,
            5000,
            500,
            1f,
            1000,
            "poi");

    private SeatOfPowerTable sopTable;

    private PoiRenderer() : base(poiSettings) { }

    protected override GameObject CreatePoolingParent() {
        GameObject poiPool = new GameObject("Poi Pool");

        poiPool.transform.SetParent(gameObject.transform);

        return poiPool;
    }

    protected override void Awake() {
        base.Awake();
        sopTable = StaticDataProvider.Get<SeatOfPowerTable>();
    }

    protected override IList<IMapObjectRenderStep> InitSteps() {
        return new List<IMapObjectRenderStep> {
            new GetTerrainHeightStep(),
            new SopAttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<NameIndicatorPool>()),
            new SopAttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<FireVfxPool>()),
            new SopAttachedObjectPoolStep(ServiceProvider.Current.GetRequiredService<AllegianceShieldVfxPool>())
        };
    }

    /// <summary>
    /// A type not in the table uses its type name as the prefab name. A seat of power uses its
    /// normal prefab when it is enabled or interactable, or when no disabled prefab is set. For
    /// example, Enabled false, InteractableOnMap false and an empty DisabledPrefab still yield
    /// Prefab.Name. Only a disabled, non-interactable seat with a DisabledPrefab gets that prefab.
    /// </summary>
    protected override string GetPrefabName(IMapObject mapObject) {
        SeatOfPowerMetadata sop;
        if(!sopTable.TryGet(mapObject.TypeID, out sop)) {
            return mapObject.TypeID.Name;
        }
        if(sop.Enabled || sop.InteractableOnMap) {
            return sop.Prefab.Name;
        }

        if(string.IsNullOrEmpty(sop.DisabledPrefab)) {
            return sop.Prefab.Name;
        }
        return sop.DisabledPrefab;
    }
}
