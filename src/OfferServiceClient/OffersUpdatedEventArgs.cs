/*
 * Carries the offers array from an offer response to OffersUpdated handlers.
 */
using ServiceClients.Offer.Response;
using System;

namespace OfferServiceClient
{
    public class OffersUpdatedEventArgs : EventArgs
    {
        public Offer[] Offers;
    }
}
