namespace Turbine.Assets {
    public class AssetBundleManagerOptions {
        /// <summary>
        /// Maximum number of concurrent asset loads processed.
        /// </summary>
        public int AssetLoadConcurrency { get; set; } = 16;

        /// <summary>
        /// Shared instance. Its setter is public, so a change to it is seen by every caller that
        /// uses Default.
        /// </summary>
        public static readonly AssetBundleManagerOptions Default = new AssetBundleManagerOptions();
    }
}
