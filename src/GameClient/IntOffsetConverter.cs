using System;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using System.Globalization;
using Turbine.Unity;
using Assets.Scripts.Services.City;
using GameClient;
using Turbine.Logging;

namespace GameClient
{
	/// <summary>
	/// Converts an int value to an offset value based off on the offset property
	/// </summary>
	public class IntOffsetConverter : IValueConverter
	{
		public int offset { get; set; }

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or undefined yields 0, not the offset itself.
			if (value == Turbine.Value.Undefined || value == null) {
				return 0;
			}

			return System.Convert.ToInt32 (value) + offset;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back needs a boxed int; it removes the offset again, so 7 with an offset
			// of 2 gives 5.
			return (int)value - offset;
		}
	}
}
