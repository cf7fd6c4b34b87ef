namespace GameShared.Map
{
	/// <summary>
	/// Takes a string prefix and translates an ID into a file formatted as "<prefix><id>"
	/// </summary>
	public class AssetNameIDTranslator : IStringIDTranslator<long>
	{
        /// <summary>
        /// The string prefix for this translator.
        /// </summary>
		private string assetNamePrefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetNameIDTranslator"/> class.
        /// </summary>
        /// <param name="assetNamePrefix">The string prefix for this translator.</param>
		public AssetNameIDTranslator(string assetNamePrefix)
		{
			this.assetNamePrefix = assetNamePrefix;
		}

        /// <summary>
        /// Translates the specified ID into a file name.
        /// </summary>
        /// <param name="id">The ID to translate.</param>
        /// <returns>
        /// The translated string file name.
        /// </returns>
		public string Translate(long id)
		{
			return string.Format("{0}{1}", assetNamePrefix, id);
		}
	}
}
