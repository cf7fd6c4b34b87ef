/*
 * Turns a ColorHolder with 0–255 channel values into a Unity Color, falling back to white for null
 * or any other type.
 */
using System;
using Turbine.Bindings;
using GameShared;
using UnityEngine;
using System.Globalization;

namespace GameClient
{
	public class ColorHolderToUnityColorConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			ColorHolder holder = value as ColorHolder;
			if (holder == null)
			{
				return Color.white;
			}

			// Each channel is divided by 255f, so red 128 becomes about 0.502; alpha is scaled the
			// same way.
			return new Color(holder.red / 255f, holder.green / 255f, holder.blue / 255f, holder.alpha / 255f);
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException ();
		}
	}
}
