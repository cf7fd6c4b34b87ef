/*
 * In Awake, builds a bindable list holding one GoldCatalogEntryManager per entry of the static
 * gold store item table, in the table's enumeration order.
 */
using UnityEngine;
using Turbine.Unity;
using GameClient;
using GameShared;
using Turbine.Collections;

public class GoldCatalogManager : NotificationMonoBehaviour
{

	private NotifyList<GoldCatalogEntryManager> entries;
	public NotifyList<GoldCatalogEntryManager> Entries
	{
		get{ return entries;}
		set{ SetProperty(ref entries, value, "Entries");}
	}

	void Awake()
	{
		// Entries is assigned before it is filled, so each Add goes through the list's own
		// notifications.
		Entries = new NotifyList<GoldCatalogEntryManager>();
		GoldStoreItemTable goldStoreItemTable = StaticDataProvider.Get<GoldStoreItemTable>();
		foreach (GoldStoreItem goldItem in goldStoreItemTable.GetEntries())
		{
			Entries.Add(new GoldCatalogEntryManager(goldItem) );
		}
	}
}
