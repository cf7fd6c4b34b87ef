/*
 * Holds the PvE card selection: the chosen camp's DataID as a plain field and its troop list as a
 * notifying property, so bindings refresh when TroopQuantities is replaced.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Combat;
using Turbine.Unity;

/// <summary>
/// Data model class for PvE card UI.
/// </summary>
public class PvEUIModel : NotificationMonoBehaviour
{
    public DataID SelectedCampID;

    private IList<TroopQuantity> m_troopQuantities = new List<TroopQuantity>();
    public IList<TroopQuantity> TroopQuantities
    {
        get
        {
            return m_troopQuantities == null
                ? null
                : m_troopQuantities;
        }

        set
        {
            // Only assigning a list goes through SetProperty. Adding to or removing from the
            // current list does not, and neither does setting SelectedCampID.
            this.SetProperty(ref m_troopQuantities, value);
        }
    }
}
