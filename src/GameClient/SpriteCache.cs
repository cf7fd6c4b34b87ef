using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient
{
    /// <summary>
    /// Sprites loaded by name for GetCachedSprite components: each name is loaded once and kept
    /// while at least one component holds it; a component gets its sprite through SetSprite, at
    /// once when the sprite is already loaded, else when the load completes.
    /// </summary>
    public class SpriteCache
    {
        private class Entry
        {
            public int References;
            public IPromise<Sprite> Promise;
        }

        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        private ILogger Log { get; set; }

        private IUnityTaskScheduler UnityTaskScheduler { get; set; }

        public SpriteCache(ILogManager logManager, IUnityTaskScheduler unityTaskScheduler)
        {
            Log = logManager.GetLogger<SpriteCache>();
            UnityTaskScheduler = unityTaskScheduler;
        }

        public void GetSprite(string spriteName, GetCachedSprite requester)
        {
            Entry entry;
            if (!entries.TryGetValue(spriteName, out entry))
            {
                entry = new Entry();
                entries.Add(spriteName, entry);
                entry.Promise = AssetBundleUtils.FetchAssetDeferred<Sprite>(spriteName);
            }
            entry.References++;

            entry.Promise
                .Then(UnityTaskScheduler, sprite =>
                {
                    // The component may be gone by the time the sprite arrives.
                    if (requester != null)
                    {
                        requester.SetSprite(sprite, spriteName);
                    }
                })
                .Catch(exc =>
                {
                    Log.Warn("Failed to load sprite \"{0}\": {1}", spriteName, exc.Message);
                });
        }

        public void ReleaseSprite(string spriteName)
        {
            Entry entry;
            if (!entries.TryGetValue(spriteName, out entry))
            {
                return;
            }

            entry.References--;
            if (entry.References <= 0)
            {
                entries.Remove(spriteName);
            }
        }
    }
}
