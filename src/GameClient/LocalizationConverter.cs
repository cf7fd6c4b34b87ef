/*
 * Binding converter that treats the bound value as a localization key and returns its text from
 * the current service; a null or non-string value gives an empty string, and converting back
 * throws NotSupportedException.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using UnityEngine;

namespace GameClient
{
	public class LocalizationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string key = value as string;

			if(null == key)
			{
				return string.Empty;
			}

			return LocalizationService.Current.Get(key);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
