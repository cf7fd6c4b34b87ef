namespace GameShared.Map
{
    /// <summary>
    /// Translates all deco subtree IDs to the same bundle since it only exists
    /// in one bundle.
    /// </summary>
	public class DecoSubtreeToBundleIDTranslator : IStringIDTranslator<long>
	{
		/// <summary>
		/// The id is ignored and every subtree maps to "deco_trees", the same name
		/// DecoTextAssetBundleIDTranslator uses.
		/// </summary>
		public string Translate(long id)
		{
			return "deco_trees";
		}
	}
}
