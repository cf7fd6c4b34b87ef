using Turbine;
using Turbine.Unity;
using System.Collections.Generic;
using GameShared;
using Turbine.ComponentModel;
using System.Collections;
using Turbine.Bindings;
using UnityEngine;
using Turbine.Logging;

public class AssetBrowserEntry
{
    public string Name { get; set; }
    public string PrefabName { get; set; }
    public string FootprintString { get; set; }
}

/// <summary>
/// Asset browser for dev purpose. Allows user to select from existing assets for creating a map. Data models are generated off
/// MapObjectMetadataTable class.
/// </summary>
public class AssetBrowserModel : NotificationMonoBehaviour
{
    //Entries shown in the list window
    IList<AssetBrowserEntry> m_entries = new List<AssetBrowserEntry>();
    public void Awake()
    {
        //Tap into the meta data object for map objects and generate data object for list window display
        MapObjectMetadataTable devTable = StaticDataProvider.Get<MapObjectMetadataTable>();
        // One entry per map object type: name, prefab name and a "SizeX x SizeY" footprint.
        foreach (GameShared.DataID did in devTable.GetIDs())
        {
            AssetBrowserEntry entry = new AssetBrowserEntry();
            entry.Name = did.Name;
            entry.PrefabName = devTable.GetByID(did).PrefabName.Name;
            entry.FootprintString = string.Format("{0} x {1}", devTable.GetByID(did).SizeX, devTable.GetByID(did).SizeY);
            m_entries.Add(entry);
        }
        //Trigger ui update
        Entries = Entries;
    }

    #region Properties
    public IList<AssetBrowserEntry> Entries
    {
        get { return (m_entries == null ? null : m_entries); }
        set { SetProperty(ref m_entries, value); }
    }
    #endregion
}
