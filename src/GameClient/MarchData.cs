/*
 * Bundles a march's troop list, marching loadout, a total cap, a marker value and a map selection
 * into one object. The constructor stores each argument as given, and only the selection is kept
 * behind a read-only property.
 */
using System.Collections.Generic;

using Turbine.Collections;

using GameClient.Map;

namespace GameClient
{
    /// <summary>
    /// Holds the troops, loadout and map selection for a march.
    /// </summary>
    public class MarchData
    {
        public NotifyList<ArmyBuilderTroopData> troopList;
        public List<MarchServiceClient.MarchingTroopData> troopLoadout;
        public int maxQuantityTotal;
        public long markerDef;

        /// <summary>
        /// Set only by the constructor and read through SelectionData, which has no setter.
        /// </summary>
        private MapSelectionData selectionData;

        public MarchData(NotifyList<ArmyBuilderTroopData> listOfTroops, List<MarchServiceClient.MarchingTroopData> loadout, int total, MapSelectionData selectionData, long markerDef)
        {
            troopList = listOfTroops;
            troopLoadout = loadout;
            maxQuantityTotal = total;
            this.markerDef = markerDef;
            this.selectionData = selectionData;
        }

        public MapSelectionData SelectionData
        {
            get { return selectionData; }
        }
    }
}
