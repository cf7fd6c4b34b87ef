using System;
using System.Globalization;

namespace Turbine.Testing.Exceptions
{
    /// <summary>
    /// Reports a failed assertion that compares an expected value with the actual one; both are
    /// turned into text when the exception is made.
    /// </summary>
    public class AssertActualExpectedException : TurbineTestException
    {
        readonly string actual;
        readonly string expected;

        public AssertActualExpectedException(object expected, object actual, string userMessage)
            : base(userMessage)
        {
            this.expected = expected == null ? null : expected.ToString();
            this.actual = actual == null ? null : actual.ToString();
        }

        public string Actual
        {
            get { return actual; }
        }

        public string Expected
        {
            get { return expected; }
        }

        public override string Message
        {
            get
            {
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}{3}Expected: {1}{3}Actual:   {2}",
                    base.Message,
                    Expected ?? "(null)",
                    Actual ?? "(null)",
                    Environment.NewLine);
            }
        }
    }
}
