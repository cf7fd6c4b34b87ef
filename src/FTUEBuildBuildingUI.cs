/*
 * Fills the bindable view data for one building's first construction in the tutorial. Awake turns
 * the serialized name into a DataID and assigns CurrentSelection. That setter does all the work:
 * it refills the building-requirement, item-cost and display-property lists from the building's
 * static data, sets Power and PowerGained from its progression, then derives BuildTime and
 * InstantCost. Each public property goes through SetProperty with its own name, so bound UI gets a
 * change notice per value. The levels used are fixed at 0 and 1 rather than read from the
 * selection.
 */
using System.Collections.Generic;

using UnityEngine;

using GameClient;
using GameShared;
using Turbine.Collections;
using Turbine.Unity;

public class FTUEBuildBuildingUI : NotificationMonoBehaviour
{
    /// <summary>
    /// Name turned into the building's DataID in Awake; set per instance in the Inspector.
    /// </summary>
    [SerializeField] private string buildingDIDName = string.Empty;

    private BuildingModelEntry currentSelection;
	public BuildingModelEntry CurrentSelection
	{
	    get
	    {
	        return currentSelection;
	    }

	    set
	    {
	        SetProperty(ref currentSelection, value, "CurrentSelection");

		    // currentLevel is 0 and nextLevel is 1, so the property and progression lookups below
		    // use indices currentLevel - 1 and nextLevel - 1, that is -1 and 0.
		    var currentLevel = 0;
			var nextLevel = 0 + 1;

			// Each building requirement contributes only its first entry ([0]) as a row, and rows
			// with even indices are highlighted, giving alternating stripes.
			BuildingReqList.Clear();
		    for (var i = 0; i < CurrentSelection.BuildingStaticData.BuildingRequirements.Count; ++i)
		    {
		        var reqsAtLevels = CurrentSelection.BuildingStaticData.BuildingRequirements[i];
		        BuildingReqList.Add(new BuildingLevelRequirementEntry
		        {
		            BuildingReq = reqsAtLevels[0],
		            HighlightRow = (i % 2 == 0)
		        });
		    }

		    ItemReqList.Clear();
		    // Costs for level index 0. They go into the backing field, so UpdateInstantCost reads
		    // them through Items.
		    items = CurrentSelection.BuildingStaticData.GetUpgradeCostsForLevel(1 - 1);
		    for (var i = 0; i < items.Count; ++i)
		    {
				// The list was just cleared, so this always appends; the guard only matters if
				// entries already exist.
				if (ItemReqList.Count <= i)
				{
					ItemReqList.Add(new ItemRequirementEntry());
				}
				ItemReqList[i].ItemReq = items[i];
				// The stripes continue from the building rows. With 3 building rows, item 0 gets
				// (0 + 3) % 2 = 1 and is not highlighted, while item 1 is.
				ItemReqList[i].HighlightRow = ((i + BuildingReqList.Count) % 2 == 0);
			}

			Properties.Clear();
			var curprops = CurrentSelection.BuildingStaticData.DisplayProperties;
			// The modder table is only consulted when the building has display properties.
			if (curprops != null && curprops.Count > 0)
			{
				var propModTable = StaticDataProvider.Get<PropertyModderTable>();
				var propMods = propModTable.Get(CurrentSelection.BuildingDID).PropMods;
			    for (var i = 0; i < curprops.Count; ++i)
			    {
					if (Properties.Count <= i)
					{
						Properties.Add(new PropertyAmountNextDifferential());
					}
					// Finds the modder entry whose Property matches this display property; if none
					// matches, null is passed on.
					PropertyModderEntry propMod = null;
				    for (var j = 0; j < propMods.Count; ++j)
				    {
						var prop = curprops[i];
						if (propMods[j].Property == prop)
						{
							propMod = propMods[j];
							break;
						}
				    }
				    Properties[i].SetToLevelAmount(propMod, currentLevel - 1);
				}
			}

			var progressionEntryTable = StaticDataProvider.Get<ProgressionTable>();
			var powerProg = progressionEntryTable.Get<long>(CurrentSelection.BuildingStaticData.Power);
			// Both progression values are longs truncated to int, and PowerGained is the
			// next-level value minus Power.
			Power = (int)powerProg.GetValue(currentLevel - 1);
			PowerGained = (int)powerProg.GetValue(nextLevel - 1) - Power;

			// Build time is set first because the instant cost uses BuildTime together with Items.
			UpdateBuildTime();
			UpdateInstantCost();
        }
    }

    private int power;
    private int powerGained;
    private int buildTime;
    private long instantCost;
    private List<ItemQuantity> items;
    private NotifyList<BuildingRequirementEntry> buildingReqList = new NotifyList<BuildingRequirementEntry>();
    private NotifyList<ItemRequirementEntry> itemReqList = new NotifyList<ItemRequirementEntry>();
    private NotifyList<PropertyAmountNextDifferential> properties = new NotifyList<PropertyAmountNextDifferential>();

    /// <summary>
    /// Runs the whole CurrentSelection setter once, so all lists and values are filled as soon as
    /// the component wakes.
    /// </summary>
    private void Awake()
    {
        var buildingDID = DataID.GetOrCreate(buildingDIDName);
        CurrentSelection = new BuildingModelEntry(buildingDID, 1);
    }

    public int Power
    {
        get
        {
            return power;
        }

        set
        {
            SetProperty(ref power, value, "Power");
        }
    }

    public int PowerGained
    {
        get
        {
            return powerGained;
        }

        set
        {
            SetProperty(ref powerGained, value, "PowerGained");
        }
    }

    public int BuildTime
    {
        get
        {
            return buildTime;
        }

        set
        {
            SetProperty(ref buildTime, value, "BuildTime");
        }
    }

    public long InstantCost
    {
        get
        {
            return instantCost;
        }

        set
        {
            SetProperty(ref instantCost, value, "InstantCost");
        }
    }

    public List<ItemQuantity> Items
    {
        get
        {
            return items;
        }

        set
        {
            SetProperty(ref items, value, "Items");
        }
    }

    public NotifyList<BuildingRequirementEntry> BuildingReqList
    {
        get
        {
            return buildingReqList;
        }

        set
        {
            SetProperty(ref buildingReqList, value, "BuildingReqList");
        }
    }

	public NotifyList<ItemRequirementEntry> ItemReqList
	{
		get
		{
			return this.itemReqList;
		}

		set
		{
			SetProperty(ref itemReqList, value, "ItemReqList");
		}
	}

    public NotifyList<PropertyAmountNextDifferential> Properties
    {
        get
        {
            return this.properties;
        }

        set
        {
            this.SetProperty(ref this.properties, value, "Properties");
        }
    }


    private void UpdateBuildTime()
    {
        BuildTime = currentSelection.BuildTime;
    }

    private void UpdateInstantCost()
    {
        // Converts the item costs and BuildTime into a gold amount through GoldConversionUtils.
        InstantCost = GoldConversionUtils.CalculateInstantCost(Items, BuildTime, 1);
    }

}
