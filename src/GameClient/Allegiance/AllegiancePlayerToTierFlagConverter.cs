using System;
using System.Globalization;
using Turbine.Bindings;
using SeatOfPowerServiceClient;
using GameShared;
using UnityEngine;

namespace GameClient.Allegiance
{
    /// <summary>
    /// Maps a member's Tier to a flag sprite name for ranks 1 to 4.
    /// </summary>
    public class AllegiancePlayerToTierFlagConverter : IValueConverter
    {
        /// <summary>
        /// The sprite to use to display the Rank 4 allegiance member flag
        /// </summary>
        [SerializeField]
        string Rank4String = "icon_allegiance_bannermen_rank04.png";
        
		/// <summary>
        /// The sprite to use to display the Rank 3 allegiance member flag
        /// </summary>
        [SerializeField]
        string Rank3String = "icon_allegiance_bannermen_rank03.png";
        
		/// <summary>
        /// The sprite to use to display the Rank 2 allegiance member flag
        /// </summary>
        [SerializeField]
        string Rank2String = "icon_allegiance_bannermen_rank02.png";
        
		/// <summary>
        /// The sprite to use to display the Rank 1 allegiance member flag
        /// </summary>
        [SerializeField]
        string Rank1String = "icon_allegiance_bannermen_rank01.png";

        /// <summary>
        /// Converts the AllegiancePlayer to a flag sprite based on their Tier
        /// </summary>
        /// <param name="value">A AllegiancePlayer</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-player value gets an empty name, so no flag is shown.
            if (!(value is AllegiancePlayer))
            {
                return string.Empty;
            }

            AllegiancePlayer player = (AllegiancePlayer)value;

            switch (player.Tier)
            {
                case 4:
                    return Rank4String;
                case 3:
                    return Rank3String;
                case 2:
                    return Rank2String;
                case 1:
                    return Rank1String;
                // Tier 0 has no flag.
                case 0:
                    return string.Empty;
                // Any tier outside 0 to 4 throws, so adding a tier needs a case and a sprite here.
                default:
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
