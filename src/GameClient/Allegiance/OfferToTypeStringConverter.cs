namespace GameClient.Allegiance
{
    using System;
    using System.Globalization;
    using AllegianceServiceClient;
    using Turbine;
    using Turbine.Bindings;

    public class OfferToTypeStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert value to text
        /// </summary>
        /// <param name="value">
        /// Incoming value - should be Offer
        /// </param>
        /// <param name="targetType">
        /// Type - not used
        /// </param>
        /// <param name="parameter">
        /// Parameter - not used
        /// </param>
        /// <param name="culture">
        /// Current Culture - not used
        /// </param>
        /// <returns>
        /// Value converted to text - empty string is returned if value is unrecognized.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Check for undifined or null.
            if (value == Value.Undefined || value == null)
            {
                // Return DoNothing value to assure this binding value doesn't move forward.
                return BindingValue.DoNothing;
            }

            // Check for proper type.
            if (!(value is Offer))
            {
                // Return empty string to support legacy.
                return string.Empty;
            }

            OfferResponseObject offerResponse = ((Offer)value).offer;

            // Any type other than PETITION, including INVITE, is shown as a follower request.
            return offerResponse.type == OfferModel.OfferType.PETITION ?
                LocalizationService.Current.Get("LIEGE_REQUEST") :
                LocalizationService.Current.Get("FOLLOWER_REQUEST");
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
