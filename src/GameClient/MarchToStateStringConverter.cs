/*
 * Binding converter that turns a march into a short localized status label. The march's state
 * string selects the text, and for waiting marches the march definition picks combat, gathering,
 * reinforcing or camping. A state not listed keeps the unknown-state label, and a value that is
 * not a march gives an empty string.
 */
using GameShared;
using GameShared.Map;
using System;
using Turbine;
using Turbine.Bindings;
using UnityEngine;

namespace GameClient
{
    public class MarchToStateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Undefined and null both count as no value, so the bound text is blank rather than
            // the unknown-state label.
            if (value == Value.Undefined || value == null)
                return string.Empty;

            if (!(value is MarchResponseObject))
                return string.Empty;

            string retVal = LocalizationService.Current.Get("MARCHES_UNKNOWN", true);

            MarchResponseObject marchObj = value as MarchResponseObject;

            if (marchObj == null)
            {
                return retVal;
            }

            switch (marchObj.state)
            {
                case "MARCHING":
                    // The coordinates are cast to int, which truncates toward zero. A destination
                    // at 12.7, 40.2 shows as the localized prefix followed by 12,40.
                    retVal = string.Format("{0}{1},{2}", LocalizationService.Current.Get("MARCH_TO_COORDINATES", true), (int)marchObj.destination.Position.x, (int)marchObj.destination.Position.y);
                    break;
                case "RETURNING":
                    retVal = LocalizationService.Current.Get("MARCHES_RETURNING", true);
                    break;
                // The combat label covers both the monster and the player-versus-player march
                // definitions. Any other definition not matched below falls back to camping.
                case "WAITING":
                    if (marchObj.marchDef.Equals(MarchServiceClient.Constants.MONSTER_COMBAT_MARCH_DEF_NAME) || marchObj.marchDef.Equals(MarchServiceClient.Constants.PVP_COMBAT_MARCH_DEF_NAME))
                        retVal = LocalizationService.Current.Get("MARCHES_COMBAT", true);
                    else if (marchObj.marchDef.Equals(MarchServiceClient.Constants.GATHERING_MARCH_DEF_NAME))
                        retVal = LocalizationService.Current.Get("MARCHES_GATHERING", true);
                    else if (marchObj.marchDef.Equals(MarchServiceClient.Constants.MARCH_REINFORCE))
                        retVal = LocalizationService.Current.Get("MARCHES_REINFORCING", true);
                    else
                        retVal = LocalizationService.Current.Get("MARCHES_CAMPING", true);
                    break;
                case "CREATING":
                    retVal = LocalizationService.Current.Get("MARCHES_CREATING", true);
                    break;
                // Both completion states share one label, as do the two rally states below.
                case "COMPLETING":
                case "COMPLETE":
                    retVal = LocalizationService.Current.Get("MARCHES_COMPLETE", true);
                    break;
                case "RALLY_WAIT":
                case "RALLYING":
                    retVal = LocalizationService.Current.Get("MARCHES_RALLYING", true);
                    break;
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Only one-way binding is supported; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
