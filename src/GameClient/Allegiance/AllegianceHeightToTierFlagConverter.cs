/*
 * Maps an integer level from a binding to one of four serialized icon file names in reverse order,
 * so 1 yields the rank-four icon and 4 yields the rank-one icon. Conversion back is not supported.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using UnityEngine;

namespace GameClient.Allegiance
{
    public class AllegianceHeightToTierFlagConverter : IValueConverter
    {
        [SerializeField]
        private string Rank4String = "icon_allegiance_bannermen_rank04.png";

        [SerializeField]
        private string Rank3String = "icon_allegiance_bannermen_rank03.png";

        [SerializeField]
        private string Rank2String = "icon_allegiance_bannermen_rank02.png";

        [SerializeField]
        private string Rank1String = "icon_allegiance_bannermen_rank01.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-int value, including null, yields an empty string rather than an exception.
            if (!(value is int))
            {
                return string.Empty;
            }
            switch ((int)value)
            {
                case 1:
                    return Rank4String;

                case 2:
                    return Rank3String;

                case 3:
                    return Rank2String;

                case 4:
                    return Rank1String;

                // Any int outside 1 to 4, such as 0 or 5, throws NotSupportedException, so the
                // bound source must stay within that range.
                default:
                    throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
