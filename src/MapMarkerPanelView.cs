/*
 * Panel that lists the map markers a player can pick from. Awake fills MapMarkers once from the
 * marker table, skipping markers whose prefab asset is missing or that are not selectable.
 * WillShow refreshes every entry's Selected flag each time the panel appears, so the list matches
 * the player's current marker.
 */
using GameClient;
using GameShared;
using Turbine.Collections;
using UnityEngine;

public class MapMarkerPanelView : PanelView
{
    private NotifyList<MapMarkerEntry> mapMarkers = new NotifyList<MapMarkerEntry>();

    #region Properties
    public NotifyList<MapMarkerEntry> MapMarkers
    {
        get { return mapMarkers; }
        set { SetProperty(ref mapMarkers, value); }
    }
    #endregion

    private void Awake()
    {
        foreach (MapMarker mapMarker in StaticDataProvider.Get<MapMarkerTable>().Values)
        {
            // exclude the development only 'Developers Only' marker.
            if (!AssetBundleUtils.HasAsset(mapMarker.Prefab))
            {
                continue;
            }
            if (mapMarker.Selectable)
            {
                MapMarkerEntry entry = new MapMarkerEntry();
                entry.MapMarkerData = mapMarker;

                // Entries keep the order in which the table enumerates its values.
                MapMarkers.Add(entry);
            }
        }
    }

    public override void WillShow()
    {
        base.WillShow();
        foreach (MapMarkerEntry entry in MapMarkers)
        {
            entry.UpdateSelected();
        }
    }
}
