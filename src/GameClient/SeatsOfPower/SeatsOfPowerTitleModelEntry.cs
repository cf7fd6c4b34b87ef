/*
 * Observable entry for one seat-of-power title, raising a property change for each value it keeps.
 * It holds the title and seat IDs, the owner's ID and metadata, and a derived ownership flag.
 * UpdateFromCache sets the owner and then the metadata, and setting OwnerIID also recomputes
 * IsOwned.
 */
using System;
using GameShared;
using GameShared.Player;
using Turbine.ComponentModel;

namespace GameClient.SeatsOfPower
{

    public class SeatsOfPowerTitleModelEntry : NotificationObject
    {
        public SeatsOfPowerTitleModelEntry(DataID titleId, DataID seatId)
        {
            TitleID = titleId;
            SeatID = seatId;
        }

        public void UpdateFromCache(Guid owner, PlayerMetadata ownerMetadata)
        {
            this.OwnerIID = owner;
            this.OwnerMetadata = ownerMetadata;
        }

        DataID titleID;
        public DataID TitleID
        {
            get { return titleID; }
            set
            {
                this.SetProperty<DataID>(ref titleID, value, "TitleID");
            }
        }

        DataID seatID;
        public DataID SeatID
        {
            get { return seatID; }
            set
            {
                this.SetProperty<DataID>(ref seatID, value, "SeatID");
            }
        }

        Guid ownerIID;
        /// <summary>
        /// IsOwned follows the ID: Guid.Empty gives false and any other owner gives true. The
        /// OwnerIID change is raised before the IsOwned one.
        /// </summary>
        public Guid OwnerIID
        {
            get { return ownerIID; }
            set
            {
                this.SetProperty<Guid>(ref ownerIID, value, "OwnerIID");
                Guid emptyGuid = Guid.Empty;
                this.IsOwned = !emptyGuid.Equals(value);
            }
        }

        PlayerMetadata ownerMetadata;
        public PlayerMetadata OwnerMetadata
        {
            get { return ownerMetadata; }
            set
            {
                this.SetProperty<PlayerMetadata>(ref ownerMetadata, value, "OwnerMetadata");
            }
        }

        bool isOwned;
        /// <summary>
        /// Publicly settable, but the next OwnerIID assignment overwrites it.
        /// </summary>
        public bool IsOwned
        {
            get { return isOwned; }
            set
            {
                this.SetProperty<bool>(ref isOwned, value, "IsOwned");
            }
        }


    }
}
