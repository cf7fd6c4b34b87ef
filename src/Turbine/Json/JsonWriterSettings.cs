/*
 * Holds options for writing JSON, typed with Json.NET's enums, plus two shared presets that differ
 * only in Formatting, which is Indented for Formatted.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;

namespace Turbine.Json {

	public class JsonWriterSettings {

		public static readonly JsonWriterSettings Default = new JsonWriterSettings();

		public static readonly JsonWriterSettings Formatted = new JsonWriterSettings {
			Formatting = Formatting.Indented
		};

		/// <summary>
		/// Other defaults are the current culture, RoundtripKind time zones, two-space indents,
		/// double quotes and quoted names; enums left unset keep their zero value.
		/// </summary>
		public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

		public DateFormatHandling DateFormatHandling { get; set; }

		public String DateFormatString { get; set; }

		public DateTimeZoneHandling DateTimeZoneHandling { get; set; } = DateTimeZoneHandling.RoundtripKind;

		public FloatFormatHandling FloatFormatHandling { get; set; }

		public Formatting Formatting { get; set; }

		public Int32 Indentation { get; set; } = 2;

		public Char IndentChar { get; set; } = ' ';

		public Char QuoteChar { get; set; } = '"';

		public Boolean QuoteName { get; set; } = true;

		public StringEscapeHandling StringEscapeHandling { get; set; }

	}

}
