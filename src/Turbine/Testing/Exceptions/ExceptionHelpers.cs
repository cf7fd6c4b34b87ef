/*
 * Defines assertion-failure exceptions for a testing helper. Each type builds its failure text
 * from expected and actual values, either by formatting a message itself or by passing those
 * values to a base constructor. TurbineTestException is the common root of several of them. It
 * lets a stack trace captured elsewhere replace the runtime one, and its ToString puts the type
 * name before the message.
 */
using System;
using System.Globalization;

namespace Turbine.Testing.Exceptions
{
    public class IsTypeException : AssertActualExpectedException
    {
        public IsTypeException(string expectedTypeName, string actualTypeName)
            : base(expectedTypeName, actualTypeName, "Assert.IsType() Failure")
        {
        }
    }

    public class MatchesException : TurbineTestException
    {
        /// <summary>
        /// Environment.NewLine is argument {2}, so the pattern and the value each get their own
        /// line; pattern "^a" with value "b" gives "Assert.Matches() Failure:", "Regex: ^a",
        /// "Value: b".
        /// </summary>
        public MatchesException(object expectedRegexPattern, object actual)
            : base(string.Format(
                CultureInfo.CurrentCulture,
                "Assert.Matches() Failure:{2}Regex: {0}{2}Value: {1}",
                expectedRegexPattern,
                actual,
                Environment.NewLine))
        {
        }
    }

    public class NotInRangeException : TurbineTestException
    {
        readonly string actual;
        readonly string high;
        readonly string low;

        /// <summary>
        /// The bounds and the actual value are turned into strings here, so the message keeps the
        /// text they had at construction; a null argument stays null.
        /// </summary>
        public NotInRangeException(object actual, object low, object high)
            : base("Assert.NotInRange() Failure")
        {
            this.low = low == null ? null : low.ToString();
            this.high = high == null ? null : high.ToString();
            this.actual = actual == null ? null : actual.ToString();
        }

        public string Actual
        {
            get { return actual; }
        }

        public string High
        {
            get { return high; }
        }

        public string Low
        {
            get { return low; }
        }

        /// <summary>
        /// Appends the range and the actual value to the base text using fixed "\r\n" breaks. Only
        /// Actual gets the "(null)" placeholder, so a null bound prints as empty text.
        /// </summary>
        public override string Message
        {
            get
            {
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}\r\nRange:  ({1} - {2})\r\nActual: {3}",
                    base.Message,
                    Low,
                    High,
                    Actual ?? "(null)");
            }
        }
    }

    public class SameException : AssertActualExpectedException
    {
        public SameException(object expected, object actual)
            : base(expected, actual, "Assert.Same() Failure")
        {
        }
    }

    public class SingleException : AssertCollectionCountException
    {
        /// <summary>
        /// The expected count is fixed at 1, and count is the number of items actually found.
        /// </summary>
        public SingleException(int count)
            : base(1, count)
        {
        }
    }


    public class StartsWithException : TurbineTestException
    {
        public StartsWithException(string expected, string actual)
            : base(string.Format(
                CultureInfo.CurrentCulture,
                "Assert.StartsWith() Failure:{2}Expected: {0}{2}Actual:   {1}",
                expected ?? "(null)",
                ShortenActual(expected, actual) ?? "(null)",
                Environment.NewLine))
        {
        }

        /// <summary>
        /// Trims actual to the length of expected and adds "...", so the two values compare as
        /// prefixes of equal length; expected "ab" with actual "abcdef" shows "ab...". A null
        /// actual, or one no longer than expected, is returned unchanged.
        /// </summary>
        static string ShortenActual(string expected, string actual)
        {
            if (expected == null || actual == null || actual.Length <= expected.Length)
                return actual;

            return actual.Substring(0, expected.Length) + "...";
        }
    }


    public class ThrowsException : AssertActualExpectedException
    {
        readonly string stackTrace;

        public ThrowsException(Type expectedType)
            : this(expectedType, "(No exception was thrown)", null, null)
        {
        }

        /// <summary>
        /// The thrown exception's formatted type becomes the actual value, and its message and
        /// stack trace are carried along; actual is dereferenced, so it must not be null.
        /// </summary>
        public ThrowsException(Type expectedType, Exception actual)
            : this(expectedType, ArgumentFormatter.Format(actual.GetType()), actual.Message, actual.StackTrace)
        {
        }

        /// <summary>
        /// The actual message is added after ": " only when it is non-null. The no-exception
        /// constructor passes null, so its text stays "(No exception was thrown)".
        /// </summary>
        protected ThrowsException(Type expected, string actual, string actualMessage, string stackTrace) :
            base(expected, actual + (actualMessage == null ? "" : ": " + actualMessage), "Assert.Throws() Failure")
        {
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Returns the trace captured from the thrown exception, so the report shows where that
        /// exception came from. Without one, it falls back to this exception's own trace.
        /// </summary>
        public override string StackTrace
        {
            get { return stackTrace ?? base.StackTrace; }
        }
    }

    public class TrueException : AssertActualExpectedException
    {
        /// <summary>
        /// A null value is shown as "(null)", and a non-null userMessage replaces the default
        /// failure text.
        /// </summary>
        public TrueException(string userMessage, bool? value)
            : base("True", (!value.HasValue ? "(null)" : value.ToString()), userMessage ?? "Assert.True() Failure")
        { }
    }

    public class TurbineTestException : Exception
    {
        readonly string stackTrace;

        public TurbineTestException()
        { }

        /// <summary>
        /// This is the only constructor that sets UserMessage; the others leave it null.
        /// </summary>
        public TurbineTestException(string userMessage) : base (userMessage)
        {
            UserMessage = userMessage;
        }

        protected TurbineTestException(string userMessage, Exception innerException)
            : base(userMessage, innerException)
        { }

        protected TurbineTestException(string userMessage, string stackTrace)
            : base(userMessage)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get { return stackTrace ?? base.StackTrace; }
        }

        public string UserMessage
        {
            get;
            protected set;
        }

        /// <summary>
        /// Builds "TypeName: message" and adds the stack trace on a new line. The message part is
        /// skipped when it is null or empty, and the stack part when StackTrace, possibly the
        /// overridden one, is null.
        /// </summary>
        public override string ToString()
        {
            string result = GetType().ToString();
            string message = Message;

            if (!(message == null || message.Length <= 0))
                result = String.Format("{0}: {1}", result, message);

            string stack = StackTrace;

            if (stack != null)
                result += Environment.NewLine + stack;

            return result;
        }
    }
}
