/*
 * Turns a float distance in world units into a localized, rounded string in miles or leagues,
 * chosen by MeasurementType.
 */
using System;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using System.Globalization;
using Turbine.Logging;

namespace GameClient
{
	/// <summary>
	/// Converts distance from internal World units to various real world values. 
	/// </summary>
	public class UnitsToDistanceConverter : IValueConverter 
	{
		/// <summary>
		/// One unit counts as 0.85 miles, and the leagues factor equals 0.85 / 3.
		/// </summary>
		public const float UnitToMilesMultiplier = 0.85f;
		public const float UnitToLeaguesMultiplier = 0.28333333f;

		public enum DistanceMeasurements
		{
			Leagues,
			Miles
		}

		public DistanceMeasurements MeasurementType {get; set;}

		/// Converts a float world Unit -> Distance Measurements
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{            
			if (value == Turbine.Value.Undefined || value == null)
			{
				return string.Empty;
			}
			// Only a boxed float is accepted; an int or double is logged and yields an empty
			// string.
			if (!(value is float))
			{
				LogManager.Current.GetLogger<UnitsToDistanceConverter>().Warn("provided non-float value parameter, got type {0}", value.GetType());
				return string.Empty;
			}

			var valueNum = (float)value;

			switch (MeasurementType) {
			case DistanceMeasurements.Miles:
				// The localized format string receives the rounded number, so 100 units show as 85
				// miles or, with leagues, 28.
				return string.Format(LocalizationService.Current.Get("MEASUREMENT_UNITS_MILES", true),  Math.Round(valueNum * (UnitToMilesMultiplier)));
			case DistanceMeasurements.Leagues:
				return string.Format(LocalizationService.Current.Get("MEASUREMENT_UNITS_LEAGUES", true),  Math.Round(valueNum * (UnitToLeaguesMultiplier)));

			default:
				// The enum has only two members, so this is reached only by a value cast to
				// DistanceMeasurements from outside that range.
				throw new NotImplementedException("Failed to convert measurement type: " + MeasurementType + ". Not implemented.");
			}
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException ();
		}
	}
}
