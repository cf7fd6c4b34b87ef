/*
 * Passes a string binding value through unchanged. When the value is null, empty or not a string,
 * it substitutes FallbackStringIfNull, localized if ShouldLocalizeFallback is set.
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

public class NullToStringConverter  : IValueConverter
{
	public string FallbackStringIfNull { get; set; }
	public bool ShouldLocalizeFallback { get; set;}

	public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
	{
		// The as cast yields null for values that are not strings, so a number, for example, also
		// gets the fallback instead of its text.
		string stringValue = value as string;

		if(String.IsNullOrEmpty (stringValue))
		{
			return ShouldLocalizeFallback ? LocalizationService.Current.Get(FallbackStringIfNull,true) : FallbackStringIfNull;
		}

		return stringValue;
	}

	public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException ();
	}
}
