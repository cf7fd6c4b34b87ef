namespace Turbine.Advertisement
{
    public enum AdvertisementType
    {
        /// <summary>
        /// An interstitial pause between segments of content.
        /// </summary>
        Interstitial,

        /// <summary>
        /// A network for cross-promoting applications which is optionally allows the offering
        /// of additional content for client credits.
        /// </summary>
        Offerwall,

        /// <summary>
        /// A video that optionally allows the offering of additional content for client credits.
        /// </summary>
        Video
    }
}
