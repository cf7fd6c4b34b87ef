/*
 * Formats a numeric binding value with thousands separators and no decimals. It returns an empty
 * string for unsupported types or for values below HideValuesLessThan.
 */
using System;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using System.Globalization;
using Turbine.Logging;
using UnityEngine.Purchasing;
using Turbine.Unity.Bindings;
using Turbine.Unity;
using UnityEngine.UI;
using Assets.Scripts.Services.City;
using GameClient;

namespace GameClient
{
	public class DoubleToCommaNumberConverter : IValueConverter
	{
		public int HideValuesLessThan { get; set;}
			
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double actualValue;
			// Only float, double, int and long are accepted; decimal, short and other types give
			// an empty string.
			if( value is float || value is double || value is int || value is long )
				actualValue = System.Convert.ToDouble (value);
			else
				return "";

			if(actualValue < HideValuesLessThan)
				return "";

			// en-US fixes the separator whatever the device locale, and N0 rounds: 1234567.8
			// becomes "1,234,568".
			return (actualValue).ToString("N0", new CultureInfo("en-US"));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
