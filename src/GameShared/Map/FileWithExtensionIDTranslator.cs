namespace GameShared.Map
{
    /// <summary>
    /// Translates a serialized ID to a file name composed of a string prefix, the serialized ID,
    /// then a string suffix/file extension.
    /// </summary>
	public class FileWithExtensionIDTranslator : IStringIDTranslator<long>
	{
        /// <summary>
        /// The string prefix.
        /// </summary>
		private string filePrefix;

        /// <summary>
        /// The string suffix/file extension.
        /// </summary>
		private string fileSuffix;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWithExtensionIDTranslator"/> class.
        /// </summary>
        /// <param name="filePrefix">The file prefix.</param>
        /// <param name="fileSuffix">The file suffix.</param>
		public FileWithExtensionIDTranslator(string filePrefix, string fileSuffix)
		{
			this.filePrefix = filePrefix;
			this.fileSuffix = fileSuffix;
		}

        /// <summary>
        /// Translates the ID into a file name.
        /// </summary>
        /// <param name="id">The id to translate.</param>
        /// <returns>
        /// The translated file name.
        /// </returns>
		public string Translate(long id)
		{
			// For example, prefix "chunk_", suffix ".bytes" and id 7 give "chunk_7.bytes". The
			// suffix must carry its own dot, and a null prefix or suffix formats as empty.
			return string.Format("{0}{1}{2}", filePrefix, id, fileSuffix);
		}
	}
}
