/*
 * Shared formatter, used through Instance, that looks up a brace-free format string as a
 * localization key before base formatting runs. For example, "{0} pts" passes through unchanged,
 * while a plain key is replaced by its text.
 */
using System;
using Turbine.Bindings;

namespace GameClient
{
	public class LocalizedBindingsStringFormatter : DefaultBindingStringFormatter
	{
		private LocalizedBindingsStringFormatter() { }

		public static IBindingStringFormatter Instance = new LocalizedBindingsStringFormatter();

		public override string Format(BindingBase binding, string formatString, object value)
		{
            if(!string.IsNullOrEmpty(formatString) && formatString.IndexOf("{") == -1 && formatString.IndexOf("}") == -1)
			{
				formatString = LocalizationService.Current.Get(formatString);
			}

			return base.Format(binding, formatString, value);
		}
	}
}
