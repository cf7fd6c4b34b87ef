using Turbine;
using Turbine.Collections;

namespace GameShared.Map
{
	/// <summary>
	/// Translates a deco DataID to a text asset file name.
	/// </summary>
	public class DecoTextAssetBundleIDTranslator : IStringIDTranslator<DataID>
	{
        /// <summary>
        /// The data id for the root node.
        /// </summary>
		private DataID RootID
		{
			get
			{
				// Loaded on first use from the deco layer metadata and then cached. DataID.Invalid
				// marks "not loaded yet".
				if(rootID == DataID.Invalid)
				{
					RStarLayerMetadata metadata = MapUtils.LoadLayerMetadata<RStarLayerMetadata>(MapLayerType.Deco);
					rootID = DataID.GetOrCreate(metadata.RootFilename);
				}

				return rootID;
			}
		}

        /// <summary>
        /// The DataID for the root node.
        /// </summary>
        private DataID rootID = DataID.Invalid;

		/// <summary>
		/// Translates the specified DataID to an asset bundle name.
		/// </summary>
		/// <param name="id">The ID to translate.</param>
		/// <returns>
		/// The asset bundle this DataID should exist in
		/// </returns>
		public string Translate(DataID id)
		{
			// Only the root node lives in a bundle named after itself. Keep "deco_trees" in step
			// with DecoSubtreeToBundleIDTranslator.
			if(id == RootID)
			{
				return id.Name;
			}
			else
			{
				return "deco_trees";	// All other deco trees are in the base tree bundle
			}
		}
	}
}
