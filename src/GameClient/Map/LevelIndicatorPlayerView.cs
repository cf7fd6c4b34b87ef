/*
 * Shows a map object's level badge and picks its background by who owns the object. The base
 * class's Attach and Detach set MapObject, and each real change calls HandleMapObjectChanged here,
 * which either resets the badge or sets the level and then the background.
 */
using UnityEngine;
using GameClient;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using GameShared;
using Turbine.Logging;
using GameShared.Player;
using GameShared.Map;
using GameClient.SeatsOfPower;
using GameClient.Allegiance;
using UnityEngine.UI;

namespace GameClient.Map
{
    public class LevelIndicatorPlayerView : LevelIndicatorView
    {
        /// <summary>
        /// Set in the inspector; img's sprite is switched among these three backgrounds.
        /// </summary>
        [SerializeField]
        Image img;
        [SerializeField]
        Sprite bgMe;
        [SerializeField]
        Sprite bgFriend;
        [SerializeField]
        Sprite bgOther;

        public LevelIndicatorPlayerView()
        {
        }
        /// <summary>
        /// Chooses the badge background: own node, allied node, or any other. A node without an
        /// owner interface counts as other.
        /// </summary>
        void ConfigureSprite()
        {
            IOwnedMapNode node = MapObject as IOwnedMapNode;
            if (node == null)
            {
                img.sprite = bgOther;
            }
            else if (node.Owner == PlayerModel.Current.MyPlayer.PlayerId)
            {
                img.sprite = bgMe;
            }
            else if (node.AllegianceId == AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID)
            {
                // A node counts as allied when its AllegianceId equals the player ID of the local
                // player's allegiance leader.
                img.sprite = bgFriend;
            }
            else
            {
                img.sprite = bgOther;
            }
        }

        protected override void HandleMapObjectChanged()
        {
            // Detach sets MapObject to null, so a detached view goes back to level 0 with the
            // other background.
            if (MapObject == null)
            {
                Level = 0;
                img.sprite = bgOther;
            }
            else
            {
                ConfigureLevel();
                ConfigureSprite();
            }
        }

    }
}
