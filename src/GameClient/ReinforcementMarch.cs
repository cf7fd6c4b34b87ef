/*
 * Wraps one march sent to reinforce the local player, together with its owner's metadata and, when
 * available, its troop loadout and the count and power totals derived from it. It is built either
 * from a march service response, which carries all three, or from a map object, which supplies
 * only the march. In the map-object case, the owner's metadata is looked up in the metadata cache.
 */
using GameShared.Map;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameShared.Player;
using MarchServiceClient;

namespace GameClient
{
	public class ReinforcementMarch : NotificationObject
	{
        MarchResponseObject march;
        PlayerMetadata metadata;
        NotifyList<MarchServiceClient.MarchLoadoutResponseObject> troopList;

        long totalTroopCount;
        double totalTroopPower;

        /// <summary>
        /// Uses the first march in the response and looks up the owner's metadata and loadout by
        /// that march's ownerId.
        /// </summary>
        public ReinforcementMarch(MarchServiceClient.GetMarchResponse response)
        {
            this.March = response.marches[0];
            this.Metadata = response.metadata.Owners[this.March.ownerId];
            this.TroopList = response.troopLoadout[this.March.ownerId];
        }

        /// <summary>
        /// Metadata stays null when the cache has no entry for the owner, and TroopList is not set
        /// on this path.
        /// </summary>
        public ReinforcementMarch(GameShared.Map.MarchMapObject marchObject)
        {
            March = marchObject.MarchData;
            PlayerMetadata metadata = null;
            ServiceProvider.Current.GetRequiredService<MarchMetadataCache>().TryGetOwnerMetadata(this.March.ownerId, out metadata);
            Metadata = metadata;
        }

        public MarchResponseObject March
        {
            get { return this.march; }
            set { this.SetProperty(ref this.march, value); }
        }

        public PlayerMetadata Metadata
        {
            get { return this.metadata; }
            set { this.SetProperty(ref this.metadata, value); }
        }

		public NotifyList<MarchServiceClient.MarchLoadoutResponseObject> TroopList 
		{
			get { return this.troopList; }
			set {
				this.SetProperty (ref this.troopList, value);
				// Example: entries of 100 troops at power 2 and 50 troops at power 5 add 150 to
				// TotalTroopCount and 100*2 + 50*5 = 450 to TotalTroopPower.
				foreach(MarchServiceClient.MarchLoadoutResponseObject troopEntry in TroopList)
				{
					TotalTroopCount += troopEntry.Quantity;
					TotalTroopPower += (troopEntry.TroopData.Power * troopEntry.Quantity);
				}			
			}
		}
        
        public long TotalTroopCount 
        {
            get { return this.totalTroopCount; }
            set { this.SetProperty(ref this.totalTroopCount, value); }
        }

        public double TotalTroopPower
        {
            get { return this.totalTroopPower; }
            set { this.SetProperty(ref this.totalTroopPower, value); }
        }
        
        ICommand sendHomeCommand = null;
        /// <summary>
        /// The command is created on first read and reused, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand SendHomeCommand
        {
            get
            {
                if (sendHomeCommand == null)
                {
                    sendHomeCommand = new RelayCommand((arg) => SendReinforcementsHome());
                }

                return sendHomeCommand;
            }
        }

        public void SendReinforcementsHome()
        {
            // Shows a localized coming-soon dialog; no request is sent to the march service here.
            DialogUtils.CreateCookie(LocalizationService.Current.Get("FEATURE_COMING_SOON_HEADER"), LocalizationService.Current.Get("FEATURE_COMING_SOON_BODY"));
        }
	}
}
