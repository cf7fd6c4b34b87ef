/*
 * Listens for seat owner-change events on the feed and turns each one into up to three callbacks
 * for registered handlers. Every event fires the general owner-changed callback. It then fires a
 * capture or loss callback when the local player is the new or previous owner, and an allegiance
 * capture or loss callback when the allegiance changed and the local allegiance is involved. Each
 * handler list is a private delegate field changed only through its Register/Unregister pair.
 */
using System;
using GameClient.Allegiance;
using GameClient.SeatsOfPower.FeedEvents;
using GameShared;

namespace GameClient.SeatsOfPower
{
    public class SeatOfPowerOwnerChangedEventDispatcher
    {
        private Action<DataID> onOwnerChangedEvent;
        private Action<DataID> capturedEvent;
        private Action<DataID> lostEvent;
        private Action<DataID> allegianceCapturedEvent;
        private Action<DataID> allegianceLostEvent;

        public SeatOfPowerOwnerChangedEventDispatcher()
        {
            // Subscribes for the lifetime of the object; no code here removes this listener.
            RoninFeedService.Current.AddListener<MapServiceSubscriber, SeatOfPowerOwnerChanged>(
                MapServiceSubscriber.SopCategory,
                OnSeatOfPowerOwnerChanged);
        }

        public void RegisterOnOwnerChanged(Action<DataID> handler)
        {
            // Removing before adding keeps a handler in this list at most once, however many times
            // it is registered.
            onOwnerChangedEvent -= handler;
            onOwnerChangedEvent += handler;
        }

        public void UnregisterOnOwnerChanged(Action<DataID> handler)
        {
            onOwnerChangedEvent -= handler;
        }

        public void RegisterOnCaptured(Action<DataID> handler)
        {
            capturedEvent -= handler;
            capturedEvent += handler;
        }

        public void UnregisterOnCaptured(Action<DataID> handler)
        {
            capturedEvent -= handler;
        }

        public void RegisterOnLost(Action<DataID> handler)
        {
            lostEvent -= handler;
            lostEvent += handler;
        }

        public void UnregisterOnLost(Action<DataID> handler)
        {
            lostEvent -= handler;
        }

        public void RegisterOnAllegianceCaptured(Action<DataID> handler)
        {
            allegianceCapturedEvent -= handler;
            allegianceCapturedEvent += handler;
        }

        public void UnregisterOnAllegianceCaptured(Action<DataID> handler)
        {
            allegianceCapturedEvent -= handler;
        }

        public void RegisterOnAllegianceLost(Action<DataID> handler)
        {
            allegianceLostEvent -= handler;
            allegianceLostEvent += handler;
        }

        public void UnregisterOnAllegianceLost(Action<DataID> handler)
        {
            allegianceLostEvent -= handler;
        }

        private void OnSeatOfPowerOwnerChanged(object sender, SeatOfPowerOwnerChanged eventData)
        {
            var seatID = eventData.SeatID;

            // Fires for every event, even when there is no local player or the owner is unchanged.
            if (onOwnerChangedEvent != null)
                onOwnerChangedEvent(seatID);

            var player = GetMyPlayerInfo();
            if (player == null)
                return;

            // If the local player is both the old and new owner, only the capture callback runs
            // because of the else.
            if (eventData.Owner == player.PlayerId)
            {
                OnCaptured(seatID);
            }
            else if (eventData.PreviousOwner == player.PlayerId)
            {
                OnLost(seatID);
            }

            // Skips the allegiance callbacks when the allegiance did not change, for example when
            // a seat passes between two members of the same allegiance.
            if (eventData.Allegiance == eventData.PreviousAllegiance)
                return;

            var myAllegiance = GetMyAllegiance();
            // Guid.Empty means the local player has no allegiance, so there is nothing to compare.
            if (myAllegiance == Guid.Empty)
                return;

            // The event's allegiance IDs are compared with the allegiance leader's player ID that
            // GetMyAllegiance returns.
            if (eventData.Allegiance == myAllegiance)
            {
                OnAllegianceCaptured(seatID);
            }
            else if(eventData.PreviousAllegiance == myAllegiance)
            {
                OnAllegianceLost(seatID);
            }
        }

        private void OnCaptured(DataID seatID)
        {
            if (capturedEvent != null)
                capturedEvent(seatID);
        }

        private void OnLost(DataID seatID)
        {
            if (lostEvent != null)
                lostEvent(seatID);
        }

        private void OnAllegianceCaptured(DataID seatID)
        {
            if (allegianceCapturedEvent != null)
                allegianceCapturedEvent(seatID);
        }

        private void OnAllegianceLost(DataID seatID)
        {
            if (allegianceLostEvent != null)
                allegianceLostEvent(seatID);
        }

        private PlayerInfo GetMyPlayerInfo()
        {
            var playerModel = PlayerModel.Current;

            var player = playerModel.MyPlayer;
            if (player == null)
                return null;

            return player;
        }

        /// <summary>
        /// Returns the allegiance leader's PlayerID, or Guid.Empty when there is no allegiance. An
        /// allegiance without a leader throws, and that exception escapes the feed callback above.
        /// </summary>
        private Guid GetMyAllegiance()
        {
            var allegianceModel = AllegianceModel.Current;

            var myAllegiance = allegianceModel.MyAllegiance;
            if (myAllegiance == null)
                return Guid.Empty;

            var rootPlayer = myAllegiance.AllegianceLeader;
            if (rootPlayer == null)
                throw new NullReferenceException("Error: No entire allegiance liege when requested by Seat of Power model!");

            return rootPlayer.PlayerID;
        }
    }
}
