/*
 * Raised when a binding path cannot be parsed. It keeps the path and the failing position as
 * properties and builds a default message from them unless the caller supplies one.
 */
using System;

namespace Turbine.Bindings
{
    public class BindingPathParseException : Exception
    {
        public string Path { get; }

        /// <summary>
        /// Zero-based index into Path where parsing stopped, taken from the parser context's
        /// CurrentPosition.
        /// </summary>
        public int Position { get; }

        public BindingPathParseException(string path, int position, string message = null, Exception innerException = null)
            : base(message ?? CreateMessage(path, position), innerException)
        {
            Path = path;
            Position = position;
        }

        private static string CreateMessage(string path, int position)
        {
            return $"Failed to parse binding path \"{path}\". Invalid character at position \"{position}\".";
        }
    }
}
