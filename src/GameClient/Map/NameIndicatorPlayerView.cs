/*
 * Player name indicator: after the base view handles a map object change, it shows the default
 * banners when no map object is set.
 */
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using UnityEngine;
using GameShared.Player;

namespace GameClient.Map
{
    public class NameIndicatorPlayerView : NameIndicatorView
    {
        protected override void HandleMapObjectChanged()
        {
            base.HandleMapObjectChanged();
            if (MapObject == null)
            {
                ConfigureDefaultBanners();
                return;
            }
        }
    }
}
