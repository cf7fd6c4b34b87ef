/*
 * Holds one troop type with a count for display, and each property raises a change notification
 * through SetProperty. The constructor looks up the troop's static definition by ID and derives
 * total power from it.
 */
using Turbine.ComponentModel;
using GameClient;
using GameShared.Combat;
using GameShared;

public class TroopQuantityView : NotificationObject
{

    private DataID troopDID;

    private int quantity;

    private TroopDef troopData;

    private int power;

    public TroopQuantityView(DataID did, int count)
    {
        TroopDID = did;
        Quantity = count;
        // Reads the TroopDID property, so it must come after TroopDID is assigned.
        TroopData = StaticDataProvider.Get<TroopTable>().Get(TroopDID);
        // Computed once from the count argument; later changes to Quantity or TroopData do not
        // update it, and the int cast drops any fractional part.
        Power = (int)(TroopData.Power * count);
    }

    public DataID TroopDID
    {
        get
        {
            return troopDID;
        }
        set
        {
            SetProperty<DataID>(ref troopDID, value, "TroopDID");
        }
    }


    public int Quantity
    {
        get
        {
            return quantity;
        }
        set
        {
            SetProperty<int>(ref quantity, value, "Quantity");
        }
    }

    public TroopDef TroopData
    {
        get
        {
            return troopData;
        }
        set
        {
            SetProperty<TroopDef>(ref troopData, value, "TroopData");
        }
    }

    public int Power
    {
        get
        {
            return power;
        }
        set
        {
            SetProperty<int>(ref power, value, "Power");
        }
    }
}
