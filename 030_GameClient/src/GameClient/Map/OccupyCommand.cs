using GameClient.Allegiance;
using GameShared.Map;
using Turbine;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using GameClient.ProductStore;
using GameShared.Progression;
using GameClient.ResourceRequestQueue;
using GameClient.RPC;
using GameClient.ConfirmationDialog;
using GameClient.UI;
using GameClient.RallyArmy;
using GameClient.TroopMarching;
using GameClient.SparkUi.Scripts.Signal;
using Faction;
using Turbine.Threading.Deferrable;
using GameClient.Globalization;

namespace GameClient.Map
{
    /// <summary>
    /// Defines no behaviour of its own; everything comes from AttackCommandBase.
    /// </summary>
    public class OccupyCommand : AttackCommandBase
    {
        public OccupyCommand()
        {
        }
    }
}
