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

/// <summary>
/// When given a bool will return trueString or falseString.
/// </summary>
namespace GameClient
{
	public class BoolToStringConverter : IValueConverter
	{
		/// <summary>
		/// The string to display when value is true
		/// </summary>
		public string TrueString { get; set; }

		/// <summary>
		/// The string to display when value is false
		/// </summary>
		public string FalseString { get; set; }

		/// <summary>
		/// Set to true if the above trueString and falseString should be localized.
		/// </summary>
		public bool ShouldLocalizeText { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null and the undefined binding value both show as empty text rather than reaching
			// the bool conversion.
			if (value == Turbine.Value.Undefined || value == null)
			{
				return string.Empty;
			}

			try
			{
				if (ShouldLocalizeText)
				{
					// With localizing on, the chosen string is a localization key, so TrueString
					// and FalseString must hold keys.
					var key = System.Convert.ToBoolean (value) ? TrueString : FalseString;
					return LocalizationService.Current.Get (key, true);
				}

				return System.Convert.ToBoolean (value) ? TrueString : FalseString;
			} 
			catch (InvalidCastException)
			{
				// Only a failed cast is caught here; a value that is the right type but
				// unparsable, such as the string "yes", throws a FormatException past this
				// handler.
				LogManager.Current.GetLogger<BoolToStringConverter>().Warn("Failed to convert value of type [{0}] to bool", value.GetType());
				return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
