/*
 * Two-way binding converter between banner text and BannerDesc. Strings are parsed with the
 * BannerDesc constructor, and BannerDesc objects are written back through ToString.
 */
using GameShared;
using System;
using System.Globalization;
using Turbine.Bindings;

namespace GameClient
{
    public class BannerStringToBannerDesc : IValueConverter
    {
        /// <summary>
        /// Null or non-string input yields BindingValue.DoNothing rather than a converted value;
        /// ConvertBack does the same for anything that is not a BannerDesc.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string bannerString = value as string;
            if (bannerString == null)
            {
                return BindingValue.DoNothing;
            }

            return new BannerDesc(bannerString);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BannerDesc banner = value as BannerDesc;
            if (banner == null)
            {
                return BindingValue.DoNothing;
            }
            return banner.ToString();
        }
    }
}
