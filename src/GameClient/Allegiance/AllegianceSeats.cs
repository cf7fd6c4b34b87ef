/*
 * Wraps the list of seat-of-power objects an allegiance holds and derives from it a parallel list
 * of shared model entries. SeatModelList is built lazily: assigning a different SeatList clears
 * it, and the next read rebuilds it through UpdateModelList. That rebuild takes each entry from
 * SeatsOfPowerModel.Current and refreshes it from the cached seat object. GetTitleOwnedByPlayer
 * scans the same raw list to find which title a given player holds.
 */
using System;
using SeatOfPowerServiceClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Collections;
using GameClient.SeatsOfPower;

namespace GameClient.Allegiance
{
	[Serializable]
	public class AllegianceSeats : NotificationObject
	{
		private NotifyList<SeatOfPowerObject> seatList;
        private NotifyList<SeatsOfPowerModelEntry> seatModelList;
	
		public AllegianceSeats(NotifyList<SeatOfPowerObject> seatList)
		{
			SeatList = seatList;
		}

		public NotifyList<SeatOfPowerObject> SeatList
		{
			get
			{
				return seatList;
			}

			set
			{
				if (SetProperty(ref seatList, value, "SeatList"))
				{
                    // Dropping the built entries forces the next SeatModelList read to rebuild
                    // them from the new seats.
                    seatModelList = null;
				}
			}
		}

        /// <summary>
        /// Returns the first match in list order: the seat's owner title from the static table, or
        /// else a title granted at that seat. It returns DataID.Invalid when nothing matches or the
        /// list is null. An owner whose seat has no table row falls through to that seat's granted
        /// titles.
        /// </summary>
        public GameShared.DataID GetTitleOwnedByPlayer(Guid playerId)
        {
            if (seatList != null)
            {
                for (var i = 0; i < seatList.Count; i++)
                {
                    var seatOfPowerObject = seatList[i];

                    if (seatOfPowerObject.Owner != null)
                    {
                        if (seatOfPowerObject.Owner.PlayerID.Equals(playerId))
                        {
                            if (StaticDataProvider.Get<GameShared.SeatOfPowerTable>().Get((long)seatOfPowerObject.ID) != null)
                            {
                                return StaticDataProvider.Get<GameShared.SeatOfPowerTable>().Get((long)seatOfPowerObject.ID).OwnerTitle;
                            }
                        }
                    }

                    // Check if this player owns a title at this seat of power
                    if (seatOfPowerObject.Titles == null)
                        continue;

                    for (var j = 0; j < seatOfPowerObject.Titles.Count; j++)
                    {
                        if (seatOfPowerObject.Titles[j].PlayerID.Equals(playerId))
                        {
                            return seatOfPowerObject.Titles[j].titleDef;
                        }
                    }
                }
            }

            return GameShared.DataID.Invalid;
        }

        public NotifyList<SeatsOfPowerModelEntry> SeatModelList
        {
            get
            {
                // If SeatList is null, UpdateModelList returns early and this getter returns null.
                if(seatModelList == null)
                {
                    UpdateModelList();
                }

                return seatModelList;
            }

            set
            {
                SetProperty(ref seatModelList, value, "SeatModelList");
            }
        }

        public void UpdateModelList()
        {
            if (SeatList == null) { return; }

            // After the first build, the existing list is cleared and refilled rather than
            // replaced, so the same instance is kept across rebuilds.
            NotifyList<SeatsOfPowerModelEntry> listToUse = this.seatModelList;
            if(listToUse == null)
            {
                listToUse = new NotifyList<SeatsOfPowerModelEntry>();
            }
            
            listToUse.Clear();

            SeatsOfPowerModel model = SeatsOfPowerModel.Current;
            foreach (var seatOfPowerObject in SeatList)
            {
                // A failure on one seat is logged and skips only that seat; the remaining seats
                // are still added.
                try
                {
                    SeatsOfPowerModelEntry entry = model.GetOrCreateEntry(seatOfPowerObject.ID);

                    entry.UpdateFromCache(seatOfPowerObject);

                    listToUse.Add(entry);
                }
                catch (Exception ex)
                {
                    Turbine.Logging.LogManager.GetLogger<AllegianceSeats>().Error("Error updating allegiance owned seats of power \n {0}", ex);
                }
            }

            // Publishes the list through the notifying setter.
            SeatModelList = listToUse;
        }
	}
}
