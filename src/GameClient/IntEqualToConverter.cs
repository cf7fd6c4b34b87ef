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
	/// When given an int, returns bool if the int converted to bool equals value.
	/// Good for binding to a sprite index
	/// </summary>
	public class IntEqualToConverter : IValueConverter
	{
		public int Value { get; set; }
		public bool GreaterOrEqual { get; set;}

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or undefined counts as not equal and not reached, so a bound flag reads false.
			if (value == Turbine.Value.Undefined || value == null)
			{
				return false;
			}

			try 
			{
				// By default this is an exact match; with GreaterOrEqual on, 5 passes a Value of
				// 3.
				if (!GreaterOrEqual) {
					return Value == System.Convert.ToInt32(value);
				}
				else
					return System.Convert.ToInt32(value) >= Value;
			}
			catch (InvalidCastException)
			{
				// Only cast failures are caught; a string that cannot be parsed as an int throws
				// past this handler.
				LogManager.Current.GetLogger<IntEqualToConverter>().Warn("Failed to convert value of type {0} to bool", value.GetType());
				return false;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
