/*
 * Extends the fade step for monsters. When a monster inside the area of interest is torn down
 * because a monster-combat march targets it, a defeat animation replaces the fade-out. Set-up and
 * immediate tear-down are inherited unchanged.
 */
using System;
using UnityEngine;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Logging;
using GameShared;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class MonsterFadeAndAnimateStep : FadeStep {
        private Turbine.Logging.ILogger Log = LogManager.GetLogger<MonsterFadeAndAnimateStep>();
        private MarchMapObjectCache marchCache;

        public MonsterFadeAndAnimateStep() {
            marchCache = ServiceProvider.Current.GetService<MarchMapObjectCache>();
        }

        public override IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            if(!MapPresenter.Current.AreaOfInterest.Contains(mapObject.Extents)) {
                return Promise.Success;
            }
            // A cached march selects the defeat animation when its destination node ID equals this
            // object's instance ID and its definition is "monster-combat". The first match ends
            // the search.
            foreach(MarchMapObject march in marchCache.CachedMapObjects) {
                if(null != march.MarchData && march.MarchData.destinationNodeId.HasValue
                    && march.MarchData.destinationNodeId.Value == mapObject.InstanceID
                    && march.MarchData.marchDef == "monster-combat") {
                    return PlayDefeatAnimation(mapObject, loadedObject);
                }
            }
            FadeController fadeController = loadedObject.GetComponent<FadeController>();
            if(null != fadeController) {
                return fadeController.Fade(show: false);
            }
            return Promise.Success;
        }

        private IPromise PlayDefeatAnimation(IMapObject mapObject, GameObject loadedObject) {
            Deferred deferred = new Deferred();
            try {
                PawnsPoseManager poseMgr = loadedObject.GetComponent<PawnsPoseManager>();
                // The promise succeeds only once the pose manager raises OnDefeatComplete, after
                // the poses have been reset. If the object has no PawnsPoseManager, subscribing
                // throws, and the exception is logged and fails the promise.
                poseMgr.OnDefeatComplete += (GameObject npc) => {
                    poseMgr.Reset();
                    deferred.Succeed();
                };
            }
            catch(Exception ex) {
                Log.Error("Failed to start death animation for {0} with exception \n{1}",
                    mapObject.TypeID.Name, ex);
                deferred.Fail(ex);
            }
            return deferred.Promise;
        }
    }
}
