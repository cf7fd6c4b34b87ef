/*
 * Logger that accumulates each rendered message in an in-memory buffer that can be read through
 * Content.
 */
using Turbine.Logging;

namespace Turbine.Logging
{
    public class StringLogger : CustomLoggerWithPattern
    {
        /// <summary>
        /// Builds a new string from the buffer on each read.
        /// </summary>
        public string Content => stringBuilder.ToString();

        /// <summary>
        /// Null messages are skipped rather than appended.
        /// </summary>
        protected virtual void Append(string message)
        {
            if (message != null)
            {
                stringBuilder.Append(message);
            }
        }

        public virtual void Clear()
        {
            stringBuilder = new System.Text.StringBuilder();
        }

        protected override void Log(LogEvent logEvent, string renderedMessage)
        {
            Append(renderedMessage);
        }

        private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    }
}
