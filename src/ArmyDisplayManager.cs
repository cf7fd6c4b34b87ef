using System.Collections.Generic;
using GameClient;
using GameShared;
using GameShared.Combat;
using Turbine.ComponentModel;
using Turbine.Unity;
using UnityEngine;

/// <summary>
/// Reads the Unity Editor serialized lists and displays troops as game objects in the 3D Scene.
/// </summary>
public class ArmyDisplayManager : NotificationMonoBehaviour
{
    private List<TroopEntry> infantryList;
    private List<TroopEntry> siegeList;
    private List<TroopEntry> mountedList;
    private List<TroopEntry> rangedList;

    [SerializeField]
    private GameObject infantryObject;
    [SerializeField]
    private GameObject siegeObject;
    [SerializeField]
    private GameObject mountedObject;
    [SerializeField]
    private GameObject rangedObject;
    [SerializeField]
    private GameObject defaultObject;
    [SerializeField]
    private GameObject siegeGrid;
    [SerializeField]
    private GameObject infantryGrid;
    [SerializeField]
    private GameObject mountedGrid;
    [SerializeField]
    private GameObject rangedGrid;
    private GameObject parentGrid;

    /// <summary>
    /// Caps on the number of blocks shown for each troop class.
    /// </summary>
    private int maxSiegeCount = 4;
    private int maxInfantryCount = 16;
    private int maxMountedCount = 8;
    private int maxRangedCount = 16;
    [SerializeField]
    private int troopsPerBlock = 100;

    private Dictionary<CombatClass, int> typeCounts = new Dictionary<CombatClass, int>();
    private Dictionary<CombatClass, List<GameObject>> typeGameObjects = new Dictionary<CombatClass, List<GameObject>>();
    /// <summary>
    /// Blocks that are hidden but kept for reuse, per class.
    /// </summary>
    private Dictionary<CombatClass, List<GameObject>> typeGameObjectsPooled = new Dictionary<CombatClass, List<GameObject>>();

    public List<TroopEntry> InfantryList
    {
        get
        {
            return this.infantryList;
        }
        set
        {
            SetProperty(ref this.infantryList, value, nameof(InfantryList));
            // Assigning null leaves the blocks currently shown in place.
            if (this.infantryList != null)
            {
                UpdateTroops(this.InfantryList, CombatClass.Infantry);
            }
        }
    }

    public List<TroopEntry> SiegeList
    {
        get
        {
            return this.siegeList;
        }
        set
        {
            SetProperty(ref this.siegeList, value, nameof(SiegeList));
            if (this.siegeList != null)
            {
                UpdateTroops(this.SiegeList, CombatClass.Siege);
            }
        }
    }

    public List<TroopEntry> MountedList
    {
        get
        {
            return this.mountedList;
        }
        set
        {
           SetProperty(ref this.mountedList, value, nameof(MountedList));
            if (this.mountedList != null)
            {
                UpdateTroops(this.MountedList, CombatClass.Mounted);
            }
        }
    }

    public List<TroopEntry> RangedList
    {
        get
        {
            return this.rangedList;
        }
        set
        {
            SetProperty(ref this.rangedList, value, nameof(RangedList));
            if (this.rangedList != null)
            {
                UpdateTroops(this.RangedList, CombatClass.Ranged);
            }
        }
    }

    /// <summary>
    /// Update the number of game objects displayed in the Unity Scene based on the new troop list contents.
    ///
    /// Game Objects will be re-used between users.
    /// If a grid already has more Game Objects than needed, they will be set to inactive and saved for later use.
    /// This will allow the display code to use less resources and shorten scroll times when changing between users.
    /// </summary>
    /// <param name="newList">The list of Troop Entries that should be displayed.</param>
    /// <param name="type">The type of troop for this list.</param>
    private void UpdateTroops(List<TroopEntry> newList, CombatClass type)
    {
        // Does nothing outside play mode, so nothing is spawned in the editor.
        if (!UnityEngine.Application.isPlaying)
        {
            return;
        }

        GameObject prefabType;

        switch (type)
        {
            case CombatClass.Infantry:
                prefabType = this.infantryObject;
                break;
            case CombatClass.Ranged:
                prefabType = this.rangedObject;
                break;
            case CombatClass.Mounted:
                prefabType = this.mountedObject;
                break;
            case CombatClass.Siege:
                prefabType = this.siegeObject;
                break;
            default:
                prefabType = this.defaultObject;
                break;
        }

        int troopCount = 0;

        for (int i = 0; i < newList.Count; i++)
        {
            troopCount += newList[i].Count;
        }

        // One block per troopsPerBlock troops, rounded up. Example: 250 troops at 100 per block
        // gives 3 blocks. A troopsPerBlock of 0 would divide by zero.
        int newBlockCount = (int)System.Math.Ceiling((double)troopCount / (double)this.troopsPerBlock);

        // Each known class selects its grid and caps the count. Other classes keep the previous
        // grid and have no cap.
        if (type == CombatClass.Siege)
        {
            this.parentGrid = this.siegeGrid;
            if (newBlockCount > this.maxSiegeCount)
            {
                newBlockCount = this.maxSiegeCount;
            }
        }

        if (type == CombatClass.Mounted)
        {
            this.parentGrid = this.mountedGrid;
            if (newBlockCount > this.maxMountedCount)
            {
                newBlockCount = this.maxMountedCount;
            }
        }

        if (type == CombatClass.Ranged)
        {
            this.parentGrid = this.rangedGrid;
            if (newBlockCount > this.maxRangedCount)
            {
                newBlockCount = this.maxRangedCount;
            }
        }

        if (type == CombatClass.Infantry)
        {
            this.parentGrid = this.infantryGrid;
            if (newBlockCount > this.maxInfantryCount)
            {
                newBlockCount = this.maxInfantryCount;
            }
        }

        int typeCount;
        bool exists;

        exists = this.typeCounts.TryGetValue(type, out typeCount);

        // The first update for a class creates its active list and pool.
        if (!exists)
        {
            // set up new pools for new grids
            this.typeCounts.Add(type, 0);
            this.typeGameObjects.Add(type, new List<GameObject>());
            this.typeGameObjectsPooled.Add(type, new List<GameObject>());
            typeCount = 0;
        }

        int oldBlockCount = typeCount;

        // if no change, do nothing
        if (newBlockCount == typeCount)
        {
            return;
        }

        // too few Game Objects in grid
        if (newBlockCount > typeCount)
        {
            // Reuse pooled GameObjects
            int index = this.typeGameObjectsPooled[type].Count - 1;
            // Takes from the end of the pool first, so the most recently hidden blocks come back
            // first.
            for (int i = oldBlockCount; i < newBlockCount; i++)
            {
                if (index < 0)
                {
                    break;
                }

                GameObject child = this.typeGameObjectsPooled[type][index];
                child.SetActive(true);
                this.typeGameObjects[type].Add(child);

                // remove from the pool, add to the active list
                this.typeGameObjectsPooled[type].RemoveAt(index);
                index--;
                oldBlockCount++;
            }

            // Add new GameObjects if needed
            for (int i = oldBlockCount; i < newBlockCount; i++)
            {
                // New blocks keep their world position when parented to the grid.
                GameObject newItem = Instantiate(prefabType);
                newItem.transform.SetParent(this.parentGrid.transform, true);
                this.typeGameObjects[type].Add(newItem);

                oldBlockCount++;
            }
        }
        else
        {
            // too many GameObjects in grid
            int index = this.typeGameObjects[type].Count - 1;

            // Hides blocks from the end of the active list and moves them to the pool.
            for (int i = 0; i < typeCount - newBlockCount; i++)
            {
                GameObject child = this.typeGameObjects[type][index];
                child.SetActive(false);

                // remove from the active list, add to the pool
                this.typeGameObjectsPooled[type].Add(child);
                this.typeGameObjects[type].RemoveAt(index);
                index--;
            }
        }

        if (this.typeCounts.ContainsKey(type))
        {
            this.typeCounts[type] = newBlockCount;
        }
    }
}
