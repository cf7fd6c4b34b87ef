/*
 * Level indicator that takes its number from the map object's own level, so the object has to be
 * an ILeveledMapNode for the cast to succeed.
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
    public class LevelIndicatorResourceView : LevelIndicatorView
    {
        public LevelIndicatorResourceView()
        {
        }
        protected override void ConfigureLevel()
        {
            Level = GetLevelFromMapNode(MapObject);
        }
    }
}
