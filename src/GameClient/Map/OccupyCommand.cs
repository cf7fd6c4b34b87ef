/*
 * Declares an occupy command that adds nothing to AttackCommandBase beyond a parameterless
 * constructor.
 */
using GameClient.Allegiance;
using GameShared.Map;
using Turbine;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using GameClient.UI;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class OccupyCommand : AttackCommandBase
    {
        public OccupyCommand()
        {
        }
    }
}
