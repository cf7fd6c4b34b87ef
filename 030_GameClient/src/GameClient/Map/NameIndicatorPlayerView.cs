using GameClient.Player;
using GameShared;
using GameShared.Map;
using GameShared.Systems;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.PubSub;
using UnityEngine;
using UI.Combat;
using GameShared.Player;

namespace GameClient.Map
{
    public class NameIndicatorPlayerView : NameIndicatorView
    {
        /// <summary>
        /// With no map object left, the default banners are restored so none from the last object
        /// remain.
        /// </summary>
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
