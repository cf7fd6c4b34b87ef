/*
 * Converts an integer item quality into a display colour for one-way bindings, and ConvertBack
 * throws.
 */
using Turbine.Bindings;
using UnityEngine;

namespace GameClient
{
    public class QualityToColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fully transparent black is returned for any value that is not an int and for any
            // quality outside 1 to 6, so unknown values draw nothing.
            Color color = new Color(0, 0, 0, 0);

            if (value is int)
            {
                switch ((int)value)
                {
                    case 1:
                        color = Color.white;
                        break;
                    case 2:
                        // Channels are byte values divided by 255 because Unity's Color takes
                        // floats from 0 to 1, and alpha defaults to 1.
                        color = new Color(107.0f / 255.0f, 216.0f / 255.0f, 18.0f / 255.0f);               //Green
                        break;
                    case 3:
                        color = new Color(37.0f / 255.0f, 146.0f / 255.0f, 221.0f / 255.0f);               //Blue
                        break;
                    case 4:
                        color = new Color(212.0f / 255.0f, 55.0f / 255.0f, 218.0f / 255.0f);               //Purple
                        break;
                    case 5:
                        color = new Color(255.0f / 255.0f, 124.0f / 255.0f, 16.0f / 255.0f);                 //Orange
                        break;
                    case 6:
                        color = Color.yellow;
                        break;
                }
            }
            return color;
        }


        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
