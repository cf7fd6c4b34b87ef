using System;
using System.Globalization;

namespace Turbine.Bindings.Converters
{
    /// <summary>
    /// A converter that converts value into a string using ToString.
    /// </summary>
    public class StringConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the case to use.
        /// </summary>
        public StringCase StringCase
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the string to prepend to the resulting string.
        /// </summary>
        public string Prefix
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the suffix to append to the resulting string.
        /// </summary>
        public string Suffix
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets wheter to separate the words.
        /// </summary>
        public bool SeparateWords
        {
            get;
            set;
        }


        /// <summary>
        /// Converts a value into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted value.</returns>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives an empty string without adding Prefix and Suffix. Any non-null
            // value, including an empty string, gets them added.
            if (value is null)
                return String.Empty;

            var result = value.ToString();

            // Words are split before the case change so that ToTitleCase and ToSentenceCase see
            // the separated words.
            if (this.SeparateWords)
                result = result.SeperateWords(" ");

            // A StringCase not listed below leaves the text as produced by ToString. ToUpper and
            // ToLower use the current culture, not the culture parameter.
            switch (this.StringCase)
            {
                case StringCase.Upper:
                    result = result.ToUpper();
                    break;

                case StringCase.Lower:
                    result = result.ToLower();
                    break;

                case StringCase.Title:
                    result = result.ToTitleCase();
                    break;

                case StringCase.Sentence:
                    result = result.ToSentenceCase();
                    break;
            }

            // A null Prefix or Suffix is formatted as an empty string. For example, Prefix "x",
            // result "Ab", Suffix null gives "xAb".
            return String.Format("{0}{1}{2}", this.Prefix, result, this.Suffix);
        }

        /// <summary>
        /// Convert the value back into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted back value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter works in one direction only; any back-conversion throws.
            throw new NotSupportedException();
        }
    }
}
