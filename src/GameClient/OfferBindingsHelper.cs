/*
 * Holds the IDs of one offer for UI bindings and works out which of them belongs to the other
 * player. Setting LiegeId or VassalId compares the value with the signed-in account's player ID
 * and copies it to OtherPlayerId when they differ. Setting Offer copies the wrapped response's
 * OfferId.
 */
using GameClient;
using GameClient.Allegiance;
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Mgp.Accounts;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    /*
     * This is a helper that migh be useful to apply generic actions on an offer or player ID since
     * we do not know if the ids are liege ids or player ids.
     */
    public class OfferBindingsHelper : NotificationMonoBehaviour
    {
        Guid otherPlayerId;
        Guid liegeId;
        Offer offer;
        Guid? offerId;
        Guid vassalId;

        public OfferBindingsHelper()
            : base()
        {
        }

        public Guid OtherPlayerId
        {
            get { return this.otherPlayerId; }
            set
            {
                SetProperty<Guid>(ref this.otherPlayerId, value, "OtherPlayerId");
            }
        }

        public Guid LiegeId
        {
            get { return this.liegeId; }
            set
            {
                var account = ServiceProvider.Current.GetService<IAccountService>();
                // PlayerId is nullable and read through Value, so the account must already have a
                // player ID. Example: with the account as vassal, setting LiegeId to the liege's
                // ID makes it OtherPlayerId, while setting VassalId to the account's own ID leaves
                // OtherPlayerId alone.
                if (value != account.PlayerId.Value)
                {
                    this.OtherPlayerId = value;
                }

                SetProperty<Guid>(ref this.liegeId, value, "LiegeId");
            }
        }

        public Offer Offer
        {
            get { return this.offer; }
            set
            {
                SetProperty<Offer>(ref this.offer, value, "Offer");
                // A null offer only logs, and OfferId keeps its previous value.
                if (this.offer == null)
                {
                    Debug.Log("Offer is null.");
                }
                else
                {
                    Debug.Log("Offer set " + this.offer.offer.OfferId);
                    // Offer is stored and notified before OfferId changes, so Offer listeners see
                    // the new offer with the old OfferId.
                    this.OfferId = this.offer.offer.OfferId;
                }
            }
        }

        public Guid? OfferId
        {
            get { return this.offerId; }
            set
            {
                SetProperty<Guid?>(ref this.offerId, value, "OfferId");
            }
        }

        public Guid VassalId
        {
            get { return this.vassalId; }
            set
            {
                var account = ServiceProvider.Current.GetService<IAccountService>();
                if (value != account.PlayerId.Value)
                {
                    this.OtherPlayerId = value;
                }

                SetProperty<Guid>(ref this.vassalId, value, "VassalId");
            }
        }

    }
}
