/*
 * Formats a long or int binding value with en-US thousands separators, so 1234567 becomes
 * "1,234,567". It returns an empty string for other types or for values below HideValuesLessThan.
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
	public class LongToCommaNumberConverter : IValueConverter
	{
		public int HideValuesLessThan { get; set;}
			
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			long actualValue;
			if (value is long || value is int)
				actualValue = System.Convert.ToInt64 (value);
			else
				return "";

			// With the default HideValuesLessThan of 0, negative numbers are hidden and zero is
			// shown.
			if(actualValue < HideValuesLessThan)
				return "";

			return (actualValue).ToString ("N0", new CultureInfo ("en-US"));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
