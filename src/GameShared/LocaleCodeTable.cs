/*
 * Holds the locales the game supports: one source locale, which defaults to en-US, plus target
 * locales imported row by row from the LocaleCodes worksheet. Import appends every non-empty code
 * it reads, so importing twice duplicates entries. Lookup accepts an exact match first, then falls
 * back to a target with the same two-letter language prefix, and finally to the source locale.
 * GetIDs returns only the target codes, as DataIDs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Turbine.ComponentModel;
using Turbine.Collections;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class LocaleCodeTable : NotificationObject, IWorksheetImporter, ISimpleStaticDataTable
	{
		private static readonly string WORKSHEET_NAME = "LocaleCodes";
		private static readonly string TARGET_LOCALE_CODES = "TargetLocaleCodes";

		private static readonly HashSet<string> WORKSHEET_HEADERS = new HashSet<string>()
        {
			TARGET_LOCALE_CODES,
        };

		private string sourceLocaleCode;
		private NotifyList<string> targetLocaleCodes;

		[JsonProperty]
		public string SourceLocaleCode
		{
			get { return sourceLocaleCode; }
			private set { SetProperty(ref sourceLocaleCode, value, "SourceLocaleCode", null); }
		}

		[JsonProperty]
		public NotifyList<string> TargetLocaleCodes
		{
			get { return targetLocaleCodes; }
			private set { SetProperty(ref targetLocaleCodes, value, "TargetLocaleCodes", null); }
		}

		public LocaleCodeTable()
			: base()
		{
			// Nothing in this class changes the source locale after this point. JSON
			// deserialization can still replace it through the private setter of the JsonProperty.
			sourceLocaleCode = "en-US";
			TargetLocaleCodes = new NotifyList<string>();
		}

		public bool IsLocaleSupported(string languageCode)
		{
			return SourceLocaleCode == languageCode || TargetLocaleCodes.Contains(languageCode);
		}

		public string FindClosestLocaleCode(string idealLocaleCode)
		{
			// Unless the code is supported outright, its first two characters are taken as the
			// language prefix, so a null code or one shorter than two characters throws. For
			// example, with targets ['fr-FR'], an input of 'fr-CA' is unsupported, its prefix 'fr'
			// matches, and 'fr-FR' is returned.
			if (IsLocaleSupported(idealLocaleCode))
			{
				return idealLocaleCode;
			}

			// check for a "close" locale code, i.e ones who
			// share same language but have different country code.
			String idealLanguageCode = idealLocaleCode.Substring(0, 2);
			
			string closeLocaleCode = null;

			for (int i=0; i<targetLocaleCodes.Count; i++)
			{
				// The first target in list order that starts with the prefix wins. The source
				// locale is not checked here; it is only the final fallback.
				if (targetLocaleCodes[i].StartsWith(idealLanguageCode))
				{
					closeLocaleCode = targetLocaleCodes[i];
					break;
				}
			}

			if (null != closeLocaleCode)
			{
				return closeLocaleCode;
			}
			return sourceLocaleCode;
		}

		// IWorksheetImporter ////////////////////////////////////////////////////

		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			// Read in the table
			WorksheetReader reader = WorksheetReader.Create(worksheets, WORKSHEET_NAME, WORKSHEET_HEADERS);
			try
			{
				while (reader.Advance())
				{
					string localeCode = reader.GetString(TARGET_LOCALE_CODES, "");
					if (!string.IsNullOrEmpty(localeCode))
					{
                        // GetCultureInfo throws for a name it does not recognise. The catch below
                        // then turns that into a single error, and the remaining rows are not
                        // read.
                        CultureInfo locale = CultureInfo.GetCultureInfo(localeCode);
						if (locale == null)
						{
							continue;
						}
						TargetLocaleCodes.Add(localeCode);
					}
				}
			}
			catch (Exception ex)
			{
				// The try wraps the whole loop, so one failing row ends the import. This error
				// names the sheet and the row where reading stopped.
				ec.Add(string.Format("Sheet {0}, Row {1}\n{2}", reader.SheetName, reader.GetCurrentRowName(), ex.ToString()));
			}
		}

		// ISimpleStaticDataTable ////////////////////////////////////////////////

		public void Verify(ErrorCollector ec)
		{
			
		}

		public IEnumerable<DataID> GetIDs()
		{
			IList<DataID> list = new List<DataID>();
			foreach (string str in TargetLocaleCodes)
			{
				list.Add(DataID.GetOrCreate(str));
			}
			return list;
		}
	}
}
