/*
 * Builds an asset name from the prefix and chunk coordinates, fetches that asset as a TextAsset
 * and returns a promise of a Stream over its bytes. Any failure is logged before it is passed on.
 */
using UnityEngine;

using System.IO;

using GameShared.Map;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

public class AssetBundleChunkLocator : IChunkInputLocator {
	string chunkPrefix;

	public AssetBundleChunkLocator(string chunkPrefix) {
		Log = LogManager.GetLogger<AssetBundleChunkLocator> ();
		this.chunkPrefix = chunkPrefix;
	}
	private Turbine.Logging.ILogger Log { get; set; }

	public IPromise<Stream> GetInputStream(Turbine.Threading.Tasks.ITaskScheduler scheduler, int chunkX, int chunkY) {
		string chunkName = GetChunkName(chunkX, chunkY);
		IPromise<Stream> streamPromise = GameClient.AssetBundleUtils.FetchAssetDeferred<TextAsset>(chunkName)
			.Then((TextAsset textAsset) => {
				return (Stream)new MemoryStream(textAsset.bytes);
			})
			.Catch ((exception) => {
				Log.Error("{0}", exception);
				throw exception;
			});
		return streamPromise;
	}
	
	private string GetChunkName(int chunkX, int chunkY) {
		// With a prefix of "deco_", chunk (3, -2) gives "deco_3--2", because a negative y keeps
		// its minus sign after the dash.
		return string.Format ("{0}{1}-{2}", chunkPrefix, chunkX, chunkY);
	}
}
