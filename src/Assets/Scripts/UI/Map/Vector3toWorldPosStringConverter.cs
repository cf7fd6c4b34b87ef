/*
 * A binding converter that turns a Vector3 into a text of the form "X: …, Y: …" using the vector's
 * x and z components, so the world z shows up as Y. Undefined, null or non-Vector3 inputs return
 * Vector3.zero rather than a string, and the non-Vector3 case also logs a warning. ConvertBack
 * always throws.
 */
using Turbine.Bindings;
using System.Globalization;
using System;
using Turbine.Logging;
using Turbine;
using UnityEngine;

namespace Assets.Scripts.UI.Map
{
    public class Vector3toWorldPosStringConverter : IValueConverter
    {

        #region IValueConverter Implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Turbine.Value.Undefined == value || value == null)
            {
                return Vector3.zero;
            }

            Vector3? position = value as Vector3?;

            if (position == null)
            {
                LogManager.Current.GetLogger<Vector3toWorldPosStringConverter>().Warn("provided value parameter is not vector3, it is type {0}", value.GetType());
                return Vector3.zero;
            }

            // No format provider is passed, so the numbers use the thread's current culture rather
            // than the culture argument.
            return string.Format("X: {0}, Y: {1}",position.Value.x, position.Value.z);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
