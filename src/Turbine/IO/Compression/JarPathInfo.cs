namespace Turbine.IO.Compression
{
    /// <summary>
    /// Represents a path with an embedded path.
    /// </summary>
    public struct JarPathInfo
    {
        /// <summary>
        /// Represents the empty jar path.
        /// </summary>
        public static readonly JarPathInfo Empty = new JarPathInfo();

        /// <summary>
        /// The path to the jar that contains the file.
        /// </summary>
        public string JarPath { get; }

        /// <summary>
        /// The path of the file within the jar archive.
        /// </summary>
        public string EntryPath { get; }

        /// <summary>
        /// Initializes a path with an embedded path.
        /// </summary>
        /// <param name="jarPath">The path to the jar that contains the file.</param>
        /// <param name="entryPath">The path of the file within the jar archive.</param>
        public JarPathInfo(string jarPath, string entryPath)
        {
            JarPath = jarPath;
            EntryPath = entryPath;
        }
    }
}
