using System;
using System.ComponentModel;

namespace Turbine.Bindings.Converters
{
    /// <summary>
    /// A converter that throws a custom exection when converting.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ForceExceptionConverter : ValueConverter
    {
        /// <summary>
        /// Gets or sets the exception for the Convert method.
        /// </summary>
        public Exception CovnertException
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the exception for the ConvertBack method.
        /// </summary>
        public Exception ConvertBackException
        {
            get;
            set;
        }


        /// <summary>
        /// Initializes a new instance of the ForceExceptionConverter class.
        /// </summary>
        public ForceExceptionConverter(Exception exception = null)
        {
            // A single exception, or null, is applied to both directions. Null makes the converter
            // fall through to the base behaviour.
            this.CovnertException = exception;
            this.ConvertBackException = exception;
        }

        /// <summary>
        /// Initializes a new instance of the ForceExceptionConverter class.
        /// </summary>
        public ForceExceptionConverter(Exception convertException, Exception convertBackException)
        {
            this.CovnertException = convertException;
            this.ConvertBackException = convertBackException;
        }


        /// <summary>
        /// Converts a value into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted value.</returns>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The same exception instance is thrown on every call.
            if (this.CovnertException != null)
                throw this.CovnertException;

            return base.Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Converts back a value back into another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture informations.</param>
        /// <returns>The converted back value.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (this.ConvertBackException != null)
                throw this.ConvertBackException;

            return base.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
