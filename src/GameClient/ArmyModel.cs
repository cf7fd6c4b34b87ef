/*
 * Keeps one ArmyModelEntry per army group (army, wounded, traps), each fed from its inventory bag,
 * and derives totals that observers follow through property notifications. Initialize subscribes
 * to the upkeep table's properties, builds the entries from the cache's current bag contents, then
 * routes later cache updates through the Unity task scheduler into UpdateArmiesFromCache. Each
 * group update refreshes the troop count and upkeep for non-wounded groups, then the wounded
 * count, then that group's listeners. Registered checks are chained into one promise before an
 * attack.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using GameShared;
using GameShared.Combat;

using Turbine.IO.Compression;

using ArmyEntry = System.Collections.Generic.KeyValuePair<GameShared.DataID, int>;
using InventoryItem = GameShared.InventoryItem;
using UpkeepEntry = GameShared.UpkeepEntry;
using TroopInventoryUpdatedEventHandler = System.EventHandler<GameShared.InventoryUpdatedEventArgs>;

using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

using Turbine.Bindings;
using Turbine.ComponentModel;

using ArmyCacheUpdated = System.Collections.Generic.KeyValuePair<GameShared.DataID, GameShared.InventoryItem>;

using Turbine.Json;

using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Newtonsoft.Json;
using GameClient;

namespace GameClient
{
/// <summary>
/// Model of a gamer's Army, Wounded Troops, and Traps tied togther as an inventory cache.
/// </summary>
[Turbine.ComponentModel.ServiceAttribute]
[Newtonsoft.Json.JsonObject(MemberSerialization.OptIn)]
public class ArmyModel : NotificationObject, IInitializeService
{

	private DataIDService didService;
	private IUnityTaskScheduler taskScheduler;
	private TroopLookupService troopLookupService;
	private InventoryCache inventoryCache;
	private HealingModel healingModel;
	private PropertyModel propertyModel;

	private int totalTroopCount = 0;
	private int woundedCount = 0;
	private float totalTroopUpkeep = 0f;

	[Newtonsoft.Json.JsonProperty()]
	private ArmyModelEntry[] m_armyEntries = new ArmyModelEntry[(int)ArmyGroup.Count];

	public enum ArmyGroup
	{
		Army = 0,
		Wounded,
		Trap,
		Count,
		/// <summary>
		/// Count doubles as the invalid marker, which GetArmyGroup returns for unrelated bags and
		/// IsValidArmyGroup rejects.
		/// </summary>
		Invalid = Count,
	};

	private UpkeepEntries upkeepEntries;

	private List<Func<string, IPromise>> preAttackPromises = new List<Func<string, IPromise>>();

	private Dictionary<ArmyGroup, Action> armyGroupUpdated = new Dictionary<ArmyGroup, Action>();

	public ArmyModel(InventoryCache inventoryCache, DataIDService didService, IUnityTaskScheduler taskScheduler, TroopLookupService troopLookupService, HealingModel healingModel, PropertyModel propertyModel)
	{
		this.inventoryCache = inventoryCache;
		this.didService = didService;
		this.taskScheduler = taskScheduler;
		this.troopLookupService = troopLookupService;
		this.healingModel = healingModel;
		this.propertyModel = propertyModel;
	}

	private static ArmyGroup GetArmyGroup(DataID bagType)
	{
		if(bagType == ReservedDataID.ArmyBag)
			return ArmyGroup.Army;
		else if(bagType == ReservedDataID.WoundedBag)
			return ArmyGroup.Wounded;
		else if(bagType == ReservedDataID.TrapBag)
			return ArmyGroup.Trap;
		else
			return ArmyGroup.Count;
	}

	private static bool IsValidArmyGroup(ArmyGroup armyGroup)
	{
		return (int)armyGroup < (int)ArmyGroup.Count;
	}

	public void Initialize()
	{
		upkeepEntries = StaticDataProvider.Get<UpkeepTable>().GetUpkeepTableEntries();

		foreach (KeyValuePair<CombatClass, UpkeepEntry> pair in upkeepEntries.PropertiesByClass)
		{
			PropertyModelEntry entry = propertyModel.GetPropertyModelEntry(pair.Value.Main);
			// A change to either the base upkeep property or its buff property recomputes the
			// whole total.
			entry.PropertyChanged += UpdateTotalTroopUpkeep;

			PropertyModelEntry entry2 = propertyModel.GetPropertyModelEntry(pair.Value.Buff);
			entry2.PropertyChanged += UpdateTotalTroopUpkeep;
		}

		for(ArmyGroup group = ArmyGroup.Army; group < ArmyGroup.Count; ++group)
		{
			m_armyEntries[(int)group] = new ArmyModelEntry(troopLookupService);
			RaisePropertyChanged(NotifyPropertyName[(int)group]);

			UpdateArmiesFromCache(group, inventoryCache.GetItems((long)BagNames[(int)group]));
		}

		// Cache events are handed to the Unity task scheduler, so the entries and their property
		// notifications only change on the Unity thread; there they run at once, so the handler is
		// added only after the entries exist.
		inventoryCache.InventoryUpdated += delegate(object sender, InventoryUpdatedEventArgs args)
		{
			taskScheduler.QueueTask(() =>
			{
				HandleInventoryUpdate(sender, args);
			}
			);
		};

		// Healing queue changes alter the wounded total without any bag update.
		healingModel.WoundedTroopsUpdated += delegate()
		{
			UpdateWoundedCount();
		};
	}

	private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
	{
		// Bags other than the three army bags map to the invalid group and are ignored.
		ArmyGroup armyGroup = GetArmyGroup(args.BagType);
		if(IsValidArmyGroup(armyGroup))
			UpdateArmiesFromCache(armyGroup, args.BagContents);
	}

	private void UpdateArmiesFromCache(ArmyGroup armyGroup, IList<InventoryItem> inventoryItems)
	{
		Turbine.Guard.Argument.IsTrue(IsValidArmyGroup(armyGroup), "armyGroup", "Invalid ArmyGroup {0}", armyGroup);

		m_armyEntries[(int)armyGroup].UpdateFromCache(inventoryItems, didService);

		// Wounded troops are left out of the army count and upkeep, but the wounded count is
		// rebuilt after every group update.
		if(armyGroup != ArmyGroup.Wounded)
		{
			UpdateTotalTroopCount();
			UpdateTotalTroopUpkeep(this, null);
        }

        UpdateWoundedCount();

		// The stored delegate becomes null once every listener has been removed, hence the null
		// check.
		if(	armyGroupUpdated.ContainsKey(armyGroup) &&
			armyGroupUpdated[armyGroup] != null)
		{
			armyGroupUpdated[armyGroup].Invoke();
		}
	}

	public int GetTroopCount(ArmyGroup armyGroup, DataID troop)
	{
		Turbine.Guard.Argument.IsTrue(IsValidArmyGroup(armyGroup), "armyGroup", "Invalid ArmyGroup {0}", armyGroup);

		return m_armyEntries[(int)armyGroup].GetTroopCount(troop);
	}

	public int TotalTroopCount
	{
		get { return totalTroopCount; }
		set { SetProperty(ref totalTroopCount, value, "TotalTroopCount"); }
	}

	public int WoundedCount
	{
		get { return woundedCount; }
		set { SetProperty(ref woundedCount, value, "WoundedCount"); }
	}

	public void UpdateTotalTroopCount()
	{
		// Reads the Army group only, so traps and wounded troops are not counted.
		TotalTroopCount = (ArmyBag != null) ? ArmyBag.TroopCount : 0;
	}

	/// <summary>
	/// The DataID of the Property that marks the amount of protected food.
	/// </summary>
	public DataID UpkeepProtectedPropertyDID
	{
		get { return ReservedDataID.Driven_FoodProtected; }
	}

	/// <summary>
	/// Gets or sets the total troop upkeep.
	/// </summary>
	public float TotalTroopUpkeep
	{
		get { return totalTroopUpkeep; }
		set { SetProperty(ref totalTroopUpkeep, value, "TotalTroopUpkeep"); }
	}

	public void UpdateTotalTroopUpkeep(object sender, PropertyChangedEventArgs e)
	{
		// Rebuilt from scratch on each call. For each combat class, base upkeep is divided by 1
		// plus the buff, with the buff clamped to at least -0.9 so the divisor stays at 0.1 or
		// more. Example: upkeep 100 with buff 0.25 gives 80; a buff of -0.95 is clamped, giving
		// 100 / 0.1 = 1000.
		TotalTroopUpkeep = 0f;
		foreach(KeyValuePair<CombatClass, GameShared.UpkeepEntry> pair in upkeepEntries.PropertiesByClass)
		{
			float upkeep = (float)propertyModel.GetValueForProperty(pair.Value.Main);
			float buffReduction = 1 + Mathf.Max((float)propertyModel.GetValueForProperty(pair.Value.Buff), -0.9f);
			TotalTroopUpkeep += (upkeep / buffReduction);
		}
	}

	private void UpdateWoundedCount()
	{
		// The wounded total is the troops in the wounded bag plus every queued healing amount; 30
		// in the bag with 5 and 10 queued gives 45.
		WoundedCount = 0;

		//Current
		if(WoundedBag != null)
		{
			WoundedCount = WoundedBag.TroopCount;
		}

		//Queued
		if(healingModel.IsHealing)
		{
			Dictionary<DataID, int> healingQueue = healingModel.HealingTroops;
			if(healingQueue != null)
			{
				foreach(KeyValuePair<DataID, int> valuePair in healingQueue)
				{
					WoundedCount += valuePair.Value;
				}
			}
		}
	}

	public void RegisterCanAttackPromise(Func<string, IPromise> canAttackPromise)
	{
		preAttackPromises.Add(canAttackPromise);
	}

	public IPromise GetCanAttackPromise(string marchType)
	{
		// Starting from an already succeeded promise makes an empty list yield success. Each check
		// is chained after the previous one in registration order.
		IPromise pendingPromises = Promise.FromSuccess();
		for(int i = 0; i < preAttackPromises.Count; ++i)
		{
			// Copying to a local gives each lambda its own check instead of the shared loop index.
			Func<string, IPromise> canAttackPromise = preAttackPromises[i];
			pendingPromises = pendingPromises.ThenWaitFor(()=>canAttackPromise(marchType));
		}

		pendingPromises.Failed += (s,e) =>
		{
			e.Handle();
		};

		return pendingPromises;
	}

	private static readonly string[] NotifyPropertyName = new string[] { "ArmyBag", "WoundedBag", "TrapBag" };
	private static readonly DataID[] BagNames = new DataID[] { ReservedDataID.ArmyBag, ReservedDataID.WoundedBag, ReservedDataID.TrapBag };

	public void AddArmyGroupUpdatedListener(ArmyGroup group, Action callback)
	{
		if(!armyGroupUpdated.ContainsKey(group))
		{
			armyGroupUpdated.Add(group, callback);
		}
		else
		{
			// Delegates are combined, so one group can have several listeners, called in
			// registration order.
			armyGroupUpdated[group] = armyGroupUpdated[group] + callback;
		}
	}

	public void RemoveArmyGroupUpdatedListener(ArmyGroup group, Action callback)
	{
		if(armyGroupUpdated.ContainsKey(group))
		{
			armyGroupUpdated[group] = armyGroupUpdated[group] - callback;
		}
	}

	public ArmyModelEntry ArmyBag
	{
		get { return m_armyEntries[(int)(ArmyGroup.Army)]; }
	}

	public ArmyModelEntry WoundedBag
	{
		get { return m_armyEntries[(int)(ArmyGroup.Wounded)]; }
	}

	public ArmyModelEntry TrapBag
	{
		get { return m_armyEntries[(int)(ArmyGroup.Trap)]; }
	}

	public override string ToString()
	{
		// With opt-in serialization, only members marked JsonProperty are written, which here is
		// the army entries array.
		return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
	}
}
}
