/*
 * Turns an AllegiancePlayer into a followers-over-slots label: 3 followers and 5 slots give "3/5".
 * Any other value, including null, yields the integer 0 rather than a string, and converting back
 * is not supported.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using SeatOfPowerServiceClient;

namespace GameClient.Allegiance
{
    public class AllegiancePlayerToFollowerCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is AllegiancePlayer))
            {
                return 0;
            }

            AllegiancePlayer player = (AllegiancePlayer)value;
            return String.Format("{0}/{1}", player.Followers, player.Slots);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
