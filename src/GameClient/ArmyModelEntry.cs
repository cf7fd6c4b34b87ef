/*
 * TroopEntry holds one troop type's count and variance and formats them for display.
 * ArmyModelEntry keeps a group's troops in three linked views: counts by DataID, TroopEntry
 * objects by DataID, and entries grouped by combat class in tier order. UpdateFromCache applies a
 * batch of changed inventory items and adjusts the running TroopCount and TroopUpkeep by each
 * item's difference from its previous count, rather than recomputing them. RaiseBindingListChanged
 * then tells observers to re-read every list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using GameShared;
using GameShared.Combat;

using Turbine.ComponentModel;

namespace GameClient
{
public class TroopEntry : NotificationObject
{
	private int count;
	private float variance;

	public TroopEntry(ICombatUnit tDef, int amount, float variance = 0.0f)
	{
		this.TroopStaticData = tDef;
		this.Count = amount;
		this.Variance = variance;
	}

	/// <summary>
	/// Information about the troop
	/// </summary>
	public ICombatUnit TroopStaticData { get; set; }

	public int Count
	{
		get { return this.count; }
		set
		{
			SetProperty(ref count, value, "Count");
			// FormattedCount depends on both Count and Variance, so each setter also announces it.
			RaisePropertyChanged("FormattedCount");
		}
	}

	public float Variance
	{
		get { return this.variance; }
		set{
			SetProperty(ref variance, value, "Variance");
			RaisePropertyChanged("FormattedCount");
		}
	}

	public string FormattedCount
	{
		get
		{
			// Variance is a fraction shown as a truncated whole percent: Count 120 with Variance
			// 0.157 shows "120 ± 15%". Zero in either value shows the plain count.
			if(Variance == 0 || Count == 0)
				return Count.ToString();
			else
				return string.Format("{0} ± {1}%", Count.ToString(), ((int)(Variance * 100)));
		}
	}
}

public class ArmyModelEntry : NotificationObject
{
	private int troopCount;
	private float troopUpkeep;

	/// <summary>
	/// While true, TroopList and the per-class list properties return null; RaiseBindingListChanged
	/// sets it for its first round of notifications.
	/// </summary>
	public bool invalidator;

	private Dictionary<DataID, int> troopList = new Dictionary<DataID, int>();
	private Dictionary<DataID, TroopEntry> troopMap = new Dictionary<DataID, TroopEntry>();
	private Dictionary<CombatClass, List<TroopEntry>> combatClassMapping = new Dictionary<CombatClass, List<TroopEntry>>();

	public ArmyModelEntry(TroopLookupService troopLookupService)
	{
		TroopLookupService = troopLookupService;
	}

	private TroopLookupService TroopLookupService { get; set; }

	public Dictionary<DataID, int> TroopList
	{
		get
		{
			if(invalidator)
				return null;
			else
				return troopList;
		}
		set{ SetProperty(ref troopList, value, "TroopList"); }
	}

	public int TroopCount
	{
		get { return troopCount; }
		set { SetProperty(ref troopCount, value, "TroopCount"); }
	}

	public float TroopUpkeep
	{
		get { return troopUpkeep; }
		set { SetProperty(ref troopUpkeep, value, "TroopUpkeep"); }
	}

	public int GetTroopCount(DataID troop)
	{
		int count = 0;
		// TryGetValue leaves count at 0 when the troop is absent.
		TroopList.TryGetValue(troop, out count);

		return count;
	}

	public void Clear()
	{
		TroopList.Clear();
		CombatClassMapping.Clear();
		TroopMap.Clear();
		TroopCount = 0;
		TroopUpkeep = 0f;
	}

	public void UpdateFromCache(IList<InventoryItem> items, DataIDService m_didService)
	{
		int count = 0;
		float upkeep = 0f;
		// Items are a partial batch: troops not listed keep their entries, and the totals are
		// adjusted rather than rebuilt.
		for(int i = 0; i < items.Count; ++i)
		{
			InventoryItem currentTroop = items[i];
			DataID troopDID = m_didService.GetDataIDByID(currentTroop.item_def);
			ICombatUnit troopDef = TroopLookupService.GetCombatUnitForID(troopDID);

			TroopEntry entry = GetOrCreateTroopEntry(troopDID, 0);
			// 0 means the entry was just created.
			int previousTotal = entry.Count;
			int currentTotal = (int)currentTroop.quantity;
			// Example: a previous count of 10 and a new count of 25 give a change of 15, which is
			// added to count and upkeep. A new count of 4 gives a change of 6, which is
			// subtracted. Equal values give 0.
			int countChange = Math.Abs(currentTotal - previousTotal);
			entry.Count = (int)currentTroop.quantity;

			//Clean Up
			if(currentTroop.is_deleted)
			{
				CombatClassMapping[troopDef.CombatClass].Remove(entry);
				TroopList.Remove(troopDID);
			}
			else if(!TroopList.ContainsKey(troopDID))
			{
				AddToCombatClassList(entry);
				TroopList.Add(troopDID, entry.Count);
			}
			else
			{
				TroopList[troopDID] = entry.Count;
			}

			float upkeepEntry = 0f;
			var troopEntry = troopDef as TroopDef;
			if(troopEntry != null)
			{
				// The upkeep change is counted only for units that are TroopDef; other combat
				// units still change the count.
				upkeepEntry = countChange * troopEntry.FloatUpkeep;
			}

			//Add to count
			if(previousTotal < currentTotal)
			{
				upkeep += upkeepEntry;
				count += countChange;
			}
			//Subtract from count
			else
			{
				upkeep -= upkeepEntry;
				count -= countChange;
			}
		}

		RaiseBindingListChanged();

		// Totals carry over between calls; Clear resets them to zero.
		TroopUpkeep += upkeep;
		TroopCount += count;
	}

	public void AddToCombatClassList(TroopEntry troopEntry)
	{
		List<TroopEntry> category;
		if(!combatClassMapping.TryGetValue(troopEntry.TroopStaticData.CombatClass, out category))
		{
			category = new List<TroopEntry>();
			combatClassMapping.Add(troopEntry.TroopStaticData.CombatClass, category);
		}

		category.Add(troopEntry);

		//Sorted With LowestEntryTier first
		category.Sort(delegate(TroopEntry x, TroopEntry y){
			return x.TroopStaticData.Tier.CompareTo(y.TroopStaticData.Tier);
		});
	}

	public TroopEntry GetOrCreateTroopEntry(DataID troopDID, int quantity)
	{
		TroopEntry entry;
		TroopMap.TryGetValue(troopDID, out entry);

		if(entry == null)
		{
			// quantity is used only when the entry is new; an existing entry keeps its count.
			entry = new TroopEntry(TroopLookupService.GetCombatUnitForID(troopDID), quantity);
			TroopMap.Add(troopDID, entry);
		}

		return entry;
	}

	public Dictionary<DataID, TroopEntry> TroopMap
	{
		get{ return troopMap; }
		set{ SetProperty(ref troopMap, value, "TroopMap"); }
	}

	public Dictionary<CombatClass, List<TroopEntry>> CombatClassMapping
	{
		get{ return combatClassMapping; }
		set{ SetProperty(ref combatClassMapping, value, "CombatClassMapping"); }
	}

	public List<TroopEntry> InfantryList
	{
		get {
			if(invalidator)
				return null;
			else
			{
				List<TroopEntry> category;
				CombatClassMapping.TryGetValue(CombatClass.INFANTRY, out category);
				return category;
			}
		}
	}

	public List<TroopEntry> SiegeList
	{
		get {
			if(invalidator)
				return null;
			else
			{
				List<TroopEntry> category;
				CombatClassMapping.TryGetValue(CombatClass.SIEGE, out category);
				return category;
			}
		}
	}

	public List<TroopEntry> MountedList
	{
		get {
			if(invalidator)
				return null;
			else
			{
				List<TroopEntry> category;
				CombatClassMapping.TryGetValue(CombatClass.MOUNTED, out category);
				return category;
			}
		}
	}

	public List<TroopEntry> RangedList
	{
		get {
			if(invalidator)
				return null;
			else
			{
				List<TroopEntry> category;
				CombatClassMapping.TryGetValue(CombatClass.RANGED, out category);
				return category;
			}
		}
	}

	public List<TroopEntry> TrapList
	{
		get {
			if(invalidator)
				return null;
			else
			{
				List<TroopEntry> category;
				CombatClassMapping.TryGetValue(CombatClass.TRAP, out category);
				return category;
			}
		}
	}

	public void RaiseBindingListChanged()
	{
		// Each list property is announced twice, first reading as null and then as the current
		// object. An observer that compares values therefore sees a change even though the same
		// collection instances are returned.
		invalidator = true;
		RaisePropertyChanged("InfantryList");
		RaisePropertyChanged("SiegeList");
		RaisePropertyChanged("MountedList");
		RaisePropertyChanged("RangedList");
		RaisePropertyChanged("TrapList");
		RaisePropertyChanged("TroopList");
		invalidator = false;
		RaisePropertyChanged("InfantryList");
		RaisePropertyChanged("SiegeList");
		RaisePropertyChanged("MountedList");
		RaisePropertyChanged("RangedList");
		RaisePropertyChanged("TrapList");
		RaisePropertyChanged("TroopList");
	}
}
}
