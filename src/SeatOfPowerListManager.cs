using System.Collections.Generic;
using GameShared;
using Turbine.Unity;

/// <summary>
/// This class handles the Seat Of Power List panel. The panel displays all of the seats.
/// This class is responsible for creating and sorting all of the SeatOfPowerEntryManagers.
/// Each SeatOfPowerEntryManager manages info for a single SeatOfPower data object.
/// </summary>
public class SeatOfPowerListManager : NotificationMonoBehaviour
{
    List<KingdomEntryManager> kingdomList;
    public List<KingdomEntryManager> KingdomList
    {
        get { return this.kingdomList; }
        set { this.SetProperty(ref this.kingdomList, value); }
    }

    /// <summary>
    /// When the seat of power panel is opened it creates a new SeatOfPowerEntryManager for every
    /// SoP and adds it to a SeatOfPowerEntryManager object.
    /// </summary>
    private void Awake()
    {
        this.kingdomList = new List<KingdomEntryManager>();
        var kingdomTable = StaticDataProvider.Get<KingdomMetaDataTable>();
        // Kingdoms appear in the order the table returns their IDs; only the seats inside each
        // kingdom are sorted.
        List<DataID> kingdomIDs = new List<DataID>(kingdomTable.GetIDs());
        for (int i = 0; i < kingdomIDs.Count; i++)
        {
            KingdomEntryManager newKingdom = new KingdomEntryManager(kingdomTable.Get(kingdomIDs[i]));
            this.KingdomList.Add(newKingdom);
        }

        // The backing field is set directly, so the change is raised here by hand for bindings.
        this.RaisePropertyChanged("KingdomList");
    }

    private void OnEnable()
    {
        foreach (var kingdom in this.KingdomList)
        {
            // Every kingdom starts collapsed each time the panel is shown, so seat requests are
            // only queued again on expand.
            kingdom.Expanded = false;
        }
    }
}
