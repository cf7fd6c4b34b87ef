using System.Collections.Generic;
using GameClient.SeatsOfPower;
using GameShared;
using Turbine;
using Turbine.ComponentModel;

/// <summary>
/// This class stores all of the data for the KingdomInfo panel (inside of the SeatOfPower list).
/// We store all of the info here in an object so that we can show and hide the KingdomInfo child object. 
/// </summary>
public class KingdomEntryManager : NotificationObject
{
    /// <summary>
    /// Create a new KingdomEntryManager. Set the variabled seen here based on the kingdom metadata
    /// and the SoPTable.
    /// </summary>
    /// <param name="kingdom">The kingdom metadata</param>
    public KingdomEntryManager(KingdomMetaData kingdom)
    {
        this.KingdomData = kingdom;

        this.SoPList = new List<SeatOfPowerEntryManager>();
        // Only seats whose Kingdom matches this kingdom's DID and that are flagged for the list
        // are kept, so a kingdom can end up with an empty list.
        var soPTable = StaticDataProvider.Get<SeatOfPowerTable>();
        foreach (var soPData in soPTable.Values)
        {
            if (soPData.Kingdom.Equals(this.KingdomData.DID) && soPData.DisplayInSoPList)
            {
                SeatOfPowerEntryManager newSoP = new SeatOfPowerEntryManager(soPData);
                this.SoPList.Add(newSoP);
            }
        }
        // Sort uses SeatOfPowerEntryManager.CompareTo: higher influence tier first, then larger
        // required allegiance, then name.
        this.SoPList.Sort();
    }

    KingdomMetaData kingdomData;

    /// <summary>
    /// This stores all of the Kingdom Metadata for this kingdom.
    /// </summary>
    public KingdomMetaData KingdomData
    {
        get { return this.kingdomData; }
        set { this.SetProperty(ref this.kingdomData, value); }
    }

    /// <summary>
    /// These are all of the seats of power located in this kingdom.
    /// </summary>
    List<SeatOfPowerEntryManager> soPList;
    public List<SeatOfPowerEntryManager> SoPList
    {
        get { return this.soPList; }
        set { this.SetProperty(ref this.soPList, value); }
    }

    /// <summary>
    /// Determines whether or not this Kingdom entry is expanded.
    /// </summary>
    bool expanded;
    public bool Expanded
    {
        get { return this.expanded; }
        set { this.SetProperty(ref this.expanded, value); }
    }

    /// <summary>
    /// This command is called when we toggle the expanded status of a Kigndom.
    /// </summary>
    ICommand toggleExpandedCommand;
    public ICommand ToggleExpandedCommand
    {
        get
        {
            if (this.toggleExpandedCommand == null)
            {
                this.toggleExpandedCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.ToggleExpanded();
                    });
            }
            return this.toggleExpandedCommand;
        }
    }

    private void ToggleExpanded()
    {
        // Seat data is requested only when expanding, not when collapsing; each seat is queued at
        // the back so requests already waiting keep priority.
        if (!this.Expanded)
        {
            var seatsModel = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            foreach (var sop in this.soPList)
            {
                seatsModel.AddSeatToBackOfRequestList(sop.SoPData.DID);
            }
        }
        this.Expanded = !this.Expanded;
    }
}
