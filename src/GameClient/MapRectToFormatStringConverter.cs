/*
 * A binding converter that formats a MapRect's X and Y as a label, putting a localized coordinate
 * prefix before each value. Undefined, null or non-MapRect values give an empty string, and the
 * wrong-type case also logs a warning. Width and height are not shown, and ConvertBack always
 * throws.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using GameShared.Map;
using Turbine.Logging;
using Turbine;

namespace GameClient
{
    public class MapRectToFormatStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Turbine.Value.Undefined == value || value == null)
            {
                return string.Empty;
            }

            if(!(value is MapRect))
            {
                LogManager.Current.GetLogger<MapRectToFormatStringConverter>().Warn("Provided with a value that is not a MapRect, it is [{0}", value.GetType());
                return string.Empty;
            }

            MapRect mapRect = (MapRect)value;
            // Example: with prefixes "X:" and "Y:", a rect at X 12 and Y 7 gives "X:12 Y:7".
            return string.Format("{0}{1} {2}{3}", LocalizationService.Current.Get("X_COORDINATE", true), mapRect.X, LocalizationService.Current.Get("Y_COORDINATE", true), mapRect.Y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
