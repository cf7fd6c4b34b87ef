/*
 * Multiplies a numeric binding value by Multiplier and can cap the result at ClampOutputTo.
 */
using UnityEngine;
using System;
using System.Globalization;
using Turbine.Bindings;

namespace GameClient
{
	public class FloatMultiplierConverter : IValueConverter
	{
		public float Multiplier { get; set; }
		public float ClampOutputTo { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			float actualValue = System.Convert.ToSingle(value);
			actualValue *= this.Multiplier;
			// A ClampOutputTo of zero means no cap; otherwise 3 × 40 = 120 with a cap of 100
			// returns 100.
			if (this.ClampOutputTo != 0)
				return Mathf.Min(actualValue, this.ClampOutputTo);
			return actualValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
