/*
 * Binding converter that inverts a boolean. Any value that is not a bool, including null, converts
 * to true, and converting back is not supported.
 */
using Turbine.Bindings;
using System.Globalization;

namespace GameClient
{
    public class BoolInverseConverter : IValueConverter
    {

        public BoolInverseConverter()
        {
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? !(bool)value : true;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
