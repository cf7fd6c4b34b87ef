/*
 * Level indicator that reads the level straight from the map object rather than from its owner;
 * the object must implement ILeveledMapNode or the cast throws.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using Turbine.Logging;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
    public class LevelIndicatorMonsterView : LevelIndicatorView
    {
        public LevelIndicatorMonsterView()
        {
        }

        protected override void ConfigureLevel()
        {
            Level = GetLevelFromMapNode(MapObject);
        }
    }
}
