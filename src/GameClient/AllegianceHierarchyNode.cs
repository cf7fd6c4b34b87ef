/*
 * Builds one node of an expandable allegiance tree from an AllegiancePlayer, copying the player's
 * name, level, follower count, banner and seat-of-power title into change-notifying properties for
 * the UI. Construction runs PopulateSelf, which either finds the title at once or, when the
 * selected allegiance has no seats loaded yet, fetches them and fills the title in later on the
 * Unity scheduler. Expanding through Toggle requests fresh player data in PopulateChildren. When
 * that data arrives, PopulateWithPlayer refreshes this node, builds one child node per vassal and
 * asks the parent to re-read its follower counts. Fetched children are reused until
 * nextRefreshTime passes.
 */
using System;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameClient.Allegiance;
using UnityEngine;

namespace GameClient
{
    public class AllegianceHierarchyNode : AbstractHierarchyNode
    {
		private string playerName;
		private string playerTitle;
		private string playerTitleSprite;
		private bool hasBannermen;
		private int bannermenCount;
		private int playerLevel;
		private BannerDesc banner;
        private bool showMembers;
        private AllegiancePlayer allegiancePlayer;

        // Next Refresh Time.  We just throw away the data after a certain amount of time.
        DateTime nextRefreshTime;

        /// <summary>
        /// The parent is typed as AllegianceHierarchyNode, which matches the cast
        /// PopulateWithPlayer makes on Parent when it updates follower counts.
        /// </summary>
        public AllegianceHierarchyNode(AllegiancePlayer player, AllegianceHierarchyNode parent) : base(parent)
        {
            PopulateSelf(player);
        }

        public string PlayerName
        {
            get
            {
                return playerName;
            }

            set
            {
               SetProperty(ref playerName, value);
            }
        }

        public string PlayerTitle
        {
            get
            {
                return playerTitle;
            }

            set
            {
                SetProperty(ref playerTitle, value);
            }
        }

        public string PlayerTitleSprite
        {
            get
            {
                return playerTitleSprite;
            }

            set
            {
                SetProperty(ref playerTitleSprite, value);
            }
        }

        public bool HasBannermen
		{
			get
			{
				return hasBannermen;
			}

            set
			{
				SetProperty(ref hasBannermen, value);
			}
		}

        public int BannermenCount
        {
            get
            {
                return bannermenCount;
            }

            set
            {
                SetProperty(ref bannermenCount, value);
            }
        }

        public int PlayerLevel
		{
			get
			{
				return playerLevel;
			}

            set
			{
				SetProperty(ref playerLevel, value);
			}
		}

        public BannerDesc Banner
		{
			get
			{
				return banner;
			}

			set
			{
				SetProperty(ref banner, value);
			}
		}

        public bool ShowMembers
		{
			get
			{
				return showMembers;
			}

            set
			{
				SetProperty(ref showMembers, value);
			}
		}

        public AllegiancePlayer AllegiancePlayer
        {
            get
            {
                return allegiancePlayer;
            }

            set
            {
                SetProperty(ref allegiancePlayer, value);
            }
        }

        /// <summary>
        /// Runs from the constructor and again from PopulateWithPlayer with freshly fetched data,
        /// so each call overwrites every property from player. The allegiancePlayer field is read
        /// below only after the AllegiancePlayer setter has stored it.
        /// </summary>
        private void PopulateSelf(AllegiancePlayer player)
        {
            this.AllegiancePlayer = player;

            PlayerName = allegiancePlayer.PlayerName;

            PlayerTitle = string.Empty;
			// Both values come from Followers, so a player with 0 followers gets HasBannermen
			// false and BannermenCount 0.
			HasBannermen = allegiancePlayer.Followers > 0;
            BannermenCount = allegiancePlayer.Followers;
			PlayerLevel = allegiancePlayer.Level;
            Banner = allegiancePlayer.BannerDescription;

            var title = DataID.Invalid;
            try
            {
                // The seats are not loaded, so the title can't be known yet. A fetch is started,
                // and title stays Invalid for the synchronous code after the try block.
                if (AllegianceModel.Current.SelectedAllegiance.Seats == null)
                {
                    AllegianceModel.Current.GetAllegianceSeatsOfPowerDeferred(AllegianceModel.Current.SelectedAllegiance).Then(ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(), seats =>
                    {
                        // Runs on the main thread when the deferred call completes and applies the
                        // title to the node directly.
                        var seatTitle = seats.GetTitleOwnedByPlayer(player.PlayerID);
                        if (seatTitle != DataID.Invalid)
                        {
                            var seatTitleData = StaticDataProvider.Get<TitleMetadataTable>().Get(seatTitle);
                            PlayerTitle = player.PlayerAvatar.UsesFemaleTitles ? LocalizationService.Current.Get(seatTitleData.FriendlyFemaleName, true) : LocalizationService.Current.Get(seatTitleData.FriendlyMaleName, true);
                            PlayerTitleSprite = seatTitleData.IconSmall;
                        }
                    });
                }
                else
                {
                    // The seats are already loaded, so the owned title is looked up now and
                    // applied after the try block.
                    title = AllegianceModel.Current.SelectedAllegiance.Seats.GetTitleOwnedByPlayer(player.PlayerID);
                }
            }
            catch (Exception e)
            {
                // An exception from the lookup or from starting the fetch is logged and leaves
                // title Invalid, so the node still builds, with an empty title.
                LogManager.GetLogger<AllegianceHierarchyNode>().Error("Error getting Allegiance owned SoPs \n{0}", e);
            }

            // On the deferred path this branch clears PlayerTitle for now, and the callback fills
            // it in once the seats arrive. PlayerTitleSprite is not cleared when no title is
            // found, so a sprite set earlier stays.
            if (title != DataID.Invalid)
            {
                var titleTable = StaticDataProvider.Get<TitleMetadataTable>();
                var titleData = titleTable.Get(title);

                // The avatar's UsesFemaleTitles flag picks the female or male friendly name, which
                // is then localized.
                PlayerTitle = player.PlayerAvatar.UsesFemaleTitles ? LocalizationService.Current.Get(titleData.FriendlyFemaleName, true) : LocalizationService.Current.Get(titleData.FriendlyMaleName, true);
                PlayerTitleSprite = titleData.IconSmall;
            }
            else
            {
                PlayerTitle = string.Empty;
            }

            //Check to see if retrieved hierarchy has children
            if (allegiancePlayer.Height == AllegianceModel.Current.MaxHierarchyHeight.Value)
            {
                // A player at MaxHierarchyHeight is treated as the deepest level loaded, so
                // members are not shown.
                this.ShowMembers = false;
            }
            else
			{
                if (this.HasBannermen == false)
                {
                    // Below the maximum height, a node with no followers cannot be expanded. This
                    // class never sets canExpand back to true.
                    canExpand = false;
                }
            }
		}

        /// <summary>
        /// Collapses an expanded node. Otherwise it expands the node, first discarding and
        /// re-fetching the children if nextRefreshTime has passed. nextRefreshTime starts at
        /// DateTime.MinValue, so the first expansion always fetches.
        /// </summary>
        public override void Toggle()
        {
            if (this.IsExpanded == true)
            {
                    Unexpand();
            }
            else
            {
                // Do we also have to refresh our children?
                if (nextRefreshTime < DateTime.Now)
                {
                    ClearChildren();
                    PopulateChildren();
                }
                // IsExpanded is set at once, before the fetched children arrive.
                // PopulateWithPlayer swaps the child list in later.
                this.IsExpanded = true;

                // Have to force this to refresh, because
                // by definition my children can't be changing.
                RaisePropertyChanged("Children");
            }
        }

        /// <summary>
        /// Requests this player's hierarchy with SelectAllegianceDeferred and hands the result to
        /// PopulateWithPlayer on the Unity scheduler, so node properties and Children change on the
        /// main thread.
        /// </summary>
        protected override void PopulateChildren()
        {
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // The refresh deadline below is set when the request starts, not when it completes.
            // With a timeout constant of 60, expanding at time T reuses the cached children on any
            // re-expansion before T+60s and re-fetches after that.
            AllegianceModel.Current.SelectAllegianceDeferred(allegiancePlayer.PlayerID, true).Then(scheduler, populatedPlayer =>
            {
                PopulateWithPlayer(populatedPlayer);
            });

            // Set our refresh time...
            nextRefreshTime = DateTime.Now.AddSeconds(StaticDataProvider.Get<GameConstantTable>().Get((int)ReservedDataID.AllegianceTimeoutRefresh).Value);
        }

        /// <summary>
        /// Called once we have the child data.
        /// </summary>
        private void PopulateWithPlayer(AllegiancePlayer newPlayer)
        {
            // Vassals are read from Bannermen below, so a missing Bannermen fails here with a
            // clear message.
            Turbine.Guard.State.IsNotNull(newPlayer.Bannermen, "Bannermen cannot be null.");
            // Refreshes this node's own properties from the newer data before its children are
            // built.
            PopulateSelf(newPlayer);

            NotifyList<AbstractHierarchyNode> newList = new NotifyList<AbstractHierarchyNode>();
            // Each vassal becomes a child node whose constructor runs PopulateSelf, which may
            // start its own seats fetch.
            foreach (AllegiancePlayer bannerman in newPlayer.Bannermen.Vassals)
            {
                newList.Add(new AllegianceHierarchyNode(bannerman, this));
            }

            // The whole list is replaced in one assignment rather than filled in place.
            Children = newList;

            // The root has no parent. Any other node asks its parent to re-read Followers from the
            // parent's own stored AllegiancePlayer.
            if(this.Parent != null)
            {
                ((AllegianceHierarchyNode)this.Parent).UpdateFollowerCount();
            }
        }

        /// <summary>
        /// Update follower counts after the children appear
        /// </summary>
        private void UpdateFollowerCount()
        {
            // Applies the same rules PopulateSelf uses for HasBannermen and BannermenCount,
            // without touching the title or other properties.
            this.HasBannermen = allegiancePlayer.Followers > 0;
            this.BannermenCount = allegiancePlayer.Followers;
        }
	}
}
