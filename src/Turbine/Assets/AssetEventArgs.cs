/*
 * Event data pairing an asset path with a Unity object. Both are required at construction, but
 * Asset can be reassigned later.
 */
using System;

namespace Turbine.Assets {
    public class AssetEventArgs : EventArgs {
        public string AssetPath { get; }
        public UnityEngine.Object Asset { get; set; }

        public AssetEventArgs(string assetPath, UnityEngine.Object asset) : base() {
            Guard.Argument.IsNotNull(assetPath, nameof(assetPath));
            Guard.Argument.IsNotNull(asset, nameof(asset));
            AssetPath = assetPath;
            Asset = asset;
        }

    }
}
