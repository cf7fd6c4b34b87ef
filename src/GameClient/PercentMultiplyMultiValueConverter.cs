/*
 * Treats the first bound value as a base amount and the others as percentages. It sums the
 * percentages and returns the base scaled by that total, truncated to an int.
 */
using Assets.Scripts.Services.City;
using GameClient;
using GameShared;
using System;
using System.Globalization;
using Turbine.Bindings;
using Turbine.Logging;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    public class PercentMultiplyMultiValueConverter : IMultiValueConverter
    {
        #region Public Methods and Operators

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Undefined or null input yields BindingValue.DoNothing rather than a number.
            if (values == (object)Turbine.Value.Undefined || values == null)
            {
                return BindingValue.DoNothing;
            }

            try
            {
                var firstValue = System.Convert.ToSingle(values[0]);
                var combinedPercents = 0f;
                for (int i = 1; i < values.Length; ++i)
                {
                    combinedPercents += System.Convert.ToSingle(values[i]);
                }

                // Base 250 with 10 and 20 percent gives 250 × 0.30 = 75; the cast truncates toward
                // zero, so 7.9 becomes 7.
                return (int)(firstValue * (combinedPercents / 100));
            }
            catch (Exception e)
            {
                // Any failure, such as an empty array at values[0] or a non-numeric entry, is
                // logged and turned into DoNothing.
                LogManager.Current.GetLogger<PercentMultiplyMultiValueConverter>().Warn("Conversion failed with exception\n{0}", e);
                return BindingValue.DoNothing;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
