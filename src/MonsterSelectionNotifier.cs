using GameClient;
using GameShared;
using GameShared.Map;
using Turbine;
using GameClient.Map;
using UnityEngine;

/// <summary>
/// Used in the new monster spawning system.
/// Notifies the MapSelectionModel when a selected monster has been despawned from the client.
/// </summary>
// New Monster System
public class MonsterSelectionNotifier : MonoBehaviour
{
    private MapSelectionModel mapSelectionModel;
    private NpcRenderer npcRenderer;

    /// <summary>
    /// Resolves services once and subscribes NotifyMonster to selection changes until destroyed; if
    /// no MapPresenter is found, npcRenderer stays null.
    /// </summary>
    private void Start()
    {
        mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
        mapSelectionModel.RegisterForSelectionChangedDelegate(NotifyMonster);

        MapPresenter mapPresenter = ServiceProvider.Current.GetRequiredService<MapPresenter>();
        if (mapPresenter == null)
        {
            return;
        }
        
        npcRenderer = (NpcRenderer)mapPresenter.GetLayerRenderer(MapLayerType.Npc);
    }

    private void OnDestroy()
    {
        // Start may not have run, so there may be nothing to unregister.
        if (mapSelectionModel != null)
        {
            mapSelectionModel.UnregisterForSelectionChangedDelegate(NotifyMonster);
        }
    }

    public void NotifyMonster()
    {
        // Selection changes also fire on deselect, so a null node means there is nothing to
        // notify.
        if (mapSelectionModel.SelectedMapNode == null) // nothing is selected
        {
            return;
        }

        long monsterInstanceID = mapSelectionModel.SelectedMapNode.InstanceID;
        Monster monster;
        // The selected node may not be a monster held by the NPC layer, or may already be
        // despawned; either way nothing happens.
        if (!npcRenderer.TryGetNPCByID(monsterInstanceID, out monster))
        {
            return;
        }

        monster.OnSelected();
    }
}
