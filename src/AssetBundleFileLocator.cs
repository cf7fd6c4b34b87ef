/*
 * Fetches the named asset as a TextAsset and returns a promise of an in-memory Stream over its
 * bytes; unlike the chunk locator, it does not log failures.
 */
using System.IO;
using UnityEngine;
using GameShared.Map;
using Turbine.Threading.Deferrable;

public class AssetBundleFileLocator : IFileInputLocator {
	public AssetBundleFileLocator() {
	}

	public IPromise<Stream> GetInputStream(Turbine.Threading.Tasks.ITaskScheduler scheduler, string filename) {
		IPromise<Stream> streamPromise = GameClient.AssetBundleUtils.FetchAssetDeferred<TextAsset>(filename)
			.Then((TextAsset textAsset) => {
				return (Stream)new MemoryStream(textAsset.bytes);
			});
		return streamPromise;
	}
}
