/*
 * Spawns one radial menu panel under this object for each distinct radial UI data ID in the node
 * type metadata table. Each panel's prefab comes from its panel config and is fetched
 * asynchronously. When it arrives, it is instantiated, parented here and told which data ID it
 * represents.
 */
using GameClient;
using GameClient.Allegiance;
using GameClient.Map;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Error;
using GameShared.Map;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts {
    internal class MapRadialMenuSpawner : MonoBehaviour {
        // Use this for initialization
        void Start() {
            var ntmTable = StaticDataProvider.Get<NodeTypeMetadataTable>();
            var metadataIDs = ntmTable.GetIDs();
            var radialButtons = new List<DataID>();
            foreach (var metadataID in metadataIDs) {
                var radialDID = ntmTable.Get(metadataID).RadialUI;
                // Several node types can share one radial UI, so invalid and already-seen IDs are
                // skipped and each panel is spawned once.
                if (DataID.Invalid.Equals(radialDID) || radialButtons.Contains(radialDID)) {
                    continue;
                }
                radialButtons.Add(radialDID);

                var panelConfig = StaticDataProvider.Get<PanelConfigTable>().Get(radialDID);
                AssetBundleUtils.FetchAssetDeferred<GameObject>(panelConfig.Prefab)
                    .Then(go => {
                        var newGO = GameObject.Instantiate(go);
                        // Passing true keeps the instance's world position while reparenting. The
                        // local rotation is then reset so the wedge aligns with this spawner.
                        newGO.transform.SetParent(transform, true);
                        newGO.transform.localEulerAngles = Vector3.zero;
                        var menuWedge = newGO.GetComponent<MapRadialPanelView>();

                        menuWedge.MyDataID = radialDID;
                        // The object is activated only after MyDataID is set, so the view has its
                        // data ID when it becomes active.
                        menuWedge.gameObject.SetActive(true);
                    });
            }
        }
    }
}
