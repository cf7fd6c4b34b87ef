/*
 * Holds a path and a shared read position that all sub-parsers advance as they consume characters.
 */
namespace Turbine.Bindings
{
    public class BindingPathParserContext
    {
        public string Path { get; }

        public int CurrentPosition { get; set; }

        public bool IsEndOfString
        {
            // The context counts as ended once the position reaches or passes the path length, so
            // an overshooting Advance also ends parsing.
            get { return Path.Length <= CurrentPosition; }
        }

        public BindingPathParserContext(string path)
        {
            Guard.Argument.IsNotNull(path, "path");
            Path = path;
        }

        /// <summary>
        /// Advance adds the length without bounds checks; callers must not move the position
        /// backwards.
        /// </summary>
        internal void Advance(int length)
        {
            CurrentPosition += length;
        }
    }
}
