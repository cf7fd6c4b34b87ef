/*
 * A binding converter that yields true when the bound value is a Guid equal to the local player's
 * PlayerId, and false for any other Guid.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using Turbine.Unity;

namespace GameClient.Allegiance
{
    public class IsPlayerMeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Undefined, null or non-Guid values get BindingValue.DoNothing instead of a bool.
            if (value == Turbine.Value.Undefined || value == null)
            {
                return BindingValue.DoNothing;
            }
            Guid? guid = value as Nullable<Guid>;
            if (!guid.HasValue)
            {
                return BindingValue.DoNothing;
            }
            Guid myPlayerId = PlayerModel.Current.MyPlayer.PlayerId;
            return guid.Value == myPlayerId;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The converter is one-way only, so converting back always throws.
            throw new NotSupportedException();
        }
    }
}
