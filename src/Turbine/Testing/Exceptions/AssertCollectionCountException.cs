/*
 * Carries the expected and actual counts both as properties and in the message, so test code can
 * check the numbers without parsing text.
 */
using System;
using System.Globalization;

namespace Turbine.Testing.Exceptions
{
    /// <summary>
    /// Reports a collection holding another number of items than expected.
    /// </summary>
    public class AssertCollectionCountException : TurbineTestException
    {
        /// <summary>
        /// The format puts actual ({1}) before expected ({0}). For example, expected 3 and actual 5
        /// give "contained 5 matching element(s) instead of 3."
        /// </summary>
        public AssertCollectionCountException(int expectedCount, int actualCount)
            : base(string.Format(
                CultureInfo.CurrentCulture,
                "The collection contained {1} matching element(s) instead of {0}.",
                expectedCount,
                actualCount))
        {
            ExpectedCount = expectedCount;
            ActualCount = actualCount;
        }

        public int ExpectedCount { get; }

        public int ActualCount { get; }
    }
}
