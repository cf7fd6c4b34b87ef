/*
 * Turns a delimited string into a dictionary of localized strings. The outer separator splits the
 * entries and drops empty ones, and the inner separator splits each entry into a key and a value,
 * both passed through StringLookup.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;
using Turbine.Resources;

namespace GameShared
{
	public class LocalizationUtils
	{
		public static Dictionary<String, String> ParseLDC( String s )
		{
			ILogManager lm = ( ServiceProvider.Current != null ? ServiceProvider.Current.GetService<ILogManager>() : LogManager.Current ).EnsureInstance();
			var log = lm.GetLogger<LocalizationUtils>();
			var separator1 = new string[] { "¯¯" };
			var separator2 = new string[] { "¬¬" };
			var dict = new Dictionary<String, String>();
			var items = s.Split( separator1, StringSplitOptions.RemoveEmptyEntries );
			for ( int i = 0; i < items.Length; ++i )
			{
				var pair = items[i].Split( separator2, StringSplitOptions.None );
				// A failing Add, such as on a repeated key, is logged and skipped, so the first
				// entry wins.
				try
				{
					dict.Add( StringLookup.Current.GetString( pair[0] ), StringLookup.Current.GetString( pair[1] ) );
				}
				catch ( Exception e )
				{
					log.Error( "{0} is a duplicate key in the string dictionary. {1}", pair[0], e.Message );
				}
			}
			return dict;
		}
	}
}
