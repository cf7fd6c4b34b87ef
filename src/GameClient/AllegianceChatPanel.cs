/*
 * A tabbed chat panel for allegiance channels that picks the tab from the player's allegiance. The
 * up-tree tab is available when the player has a liege, and the down-tree tab when they have
 * followers. UpdateAvailability recomputes both flags on enable, at Start, and whenever the
 * allegiance object reports a change while the panel is active. It switches tabs when the one
 * shown is no longer available. PanelTransitioned maps the current tab to its chat channel before
 * passing on to the base class.
 */
using System.ComponentModel;
using UnityEngine;
using GameClient.Allegiance;
using GameShared;
using System;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	public class AllegianceChatPanel : PanelViewTabbed 
	{
	    bool downTreeAvailable;
        bool upTreeAvailable;

        public AllegianceChatPanel() : base() { }

        void UpdateAvailability()
        {
            // The flags from before this update decide whether the shown tab counted as valid. A
            // tab that was showing while its tree was already unavailable is not treated as
            // currently showing.
            bool startedWithUpTree = UpTreeAvailable;
            bool startedWithDownTee = DownTreeAvailable;

            UpTreeAvailable = AllegianceModel.Current.MyAllegiance != null && AllegianceModel.Current.MyAllegiance.LiegeID != Guid.Empty;
            // The down tree exists only when this player has followers.
            DownTreeAvailable = AllegianceModel.Current.MyAllegiance != null && AllegianceModel.Current.MyAllegiance.Followers > 0;

            // Example: the player loses their liege but still has followers while the up-tree tab
            // is open. startedWithUpTree is true, so the panel switches to the down-tree tab.
            bool currentlyShowingUpTree = startedWithUpTree && currentTabPanelOptions.panelType == PanelType.UpTreeLiegeChat;
            if (UpTreeAvailable == false && DownTreeAvailable == true)
            {
                // Unknown means no tab has been chosen yet, so the single available tree is
                // selected.
                if (currentlyShowingUpTree || currentTabPanelOptions.panelType == PanelType.Unknown)
                {
                    ShowTab(new PanelOptions { panelType = PanelType.DownTreeLiegeChat }).Then(() =>
                    {
                        PanelTransitioned();
                    });
                    // Returning here makes PanelTransitioned run once, after the tab switch
                    // completes.
                    return;
                }
            }

            bool currentlyShowingDownTree = startedWithDownTee && currentTabPanelOptions.panelType == PanelType.DownTreeLiegeChat;
            if (DownTreeAvailable == false && UpTreeAvailable == true)
            {
                if (currentlyShowingDownTree || currentTabPanelOptions.panelType == PanelType.Unknown)
                {
                    ShowTab(new PanelOptions { panelType = PanelType.UpTreeLiegeChat }).Then(() =>
                    {
                        PanelTransitioned();
                    });
                    return;
                }
            }

            // When no tab switch happens, the channel is re-synced only if chat is still on the
            // Kingdom channel.
            if (ChatModel.Current.ActiveChannel == ChatFeed.Channel.Kingdom)
            {
                PanelTransitioned();
            }            
        }

        protected override void OnEnable()
        {
            UpdateAvailability();
            base.OnEnable();
        }

        #region Properties

        public bool DownTreeAvailable
        {
            get { return downTreeAvailable; }
            set { SetProperty(ref downTreeAvailable, value, "DownTreeAvailable"); }
        }

        public bool UpTreeAvailable
        {
            get { return upTreeAvailable; }
            set { SetProperty(ref upTreeAvailable, value, "UpTreeAvailable"); }
        }

        #endregion

        #region Title Panel functions

        protected void Start()
		{
			// Subscribes to the MyAllegiance instance present at Start, which must be non-null
			// here.
			AllegianceModel.Current.MyAllegiance.PropertyChanged += MyAllegiance_PropertyChanged;

			UpdateAvailability();

			PanelTransitioned();
		}

		private void MyAllegiance_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//Don't want to be responsive to change if we are not actually open/viewable.
			if(!gameObject.activeInHierarchy)
			{
				return;
			}
			
			UpdateAvailability();
		}
        
        protected override void PanelTransitioned()
        {
            //Don't want to be responsive to change if we are not actually open/viewable.
			if(!gameObject.activeInHierarchy)
			{
				return;
			}
            
			// Tab types other than these three leave ActiveChannel unchanged.
			if(this.currentTabPanelOptions.panelType == PanelType.UpTreeLiegeChat)
			{
				ChatModel.Current.ActiveChannel = ChatFeed.Channel.UpperAllegiance;
			}
			else if(this.currentTabPanelOptions.panelType == PanelType.DownTreeLiegeChat)
			{
				ChatModel.Current.ActiveChannel = ChatFeed.Channel.LowerAllegiance;
			}
			else if(this.currentTabPanelOptions.panelType == PanelType.FullAllegianceChat)
			{
				ChatModel.Current.ActiveChannel = ChatFeed.Channel.FullAllegiance;
			}

            base.PanelTransitioned();
        }
        #endregion
    }
}
