/*
 * Resolves a seat-of-power DataID to the localized male name of the title that owns it, using two
 * static data tables.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using UnityEngine;
using GameShared;
using Turbine.Unity.Bindings;
using GameClient;


namespace GameClient
{
	public class SoPDIDToTitleConverter: IValueConverter
	{
		#region IValueConverter

		public object Convert (object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == Turbine.Value.Undefined || value == null)
			{
				return BindingValue.DoNothing;
			}

			// A non-DataID or invalid ID gives an empty string, while Undefined or null gives
			// BindingValue.DoNothing.
			if (!(value is DataID) || !((DataID)value).IsValid())
			{
				return string.Empty;
			}

			var seatOfPowerTable = GameShared.StaticDataProvider.Get<SeatOfPowerTable> ();
			var titleTable = GameShared.StaticDataProvider.Get<TitleMetadataTable> ();

			// The lookup goes from the seat-of-power row to its OwnerTitle, then to that title's
			// row, and uses FriendlyMaleName as the localization key.
			return LocalizationService.Current.Get(titleTable.Get((seatOfPowerTable.Get((DataID)value).OwnerTitle)).FriendlyMaleName,true);
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException ();
		}

		#endregion
	}

}
