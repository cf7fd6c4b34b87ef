/*
 * Fades a map object's own loaded instance in on set-up and out on tear-down, and does nothing for
 * instances without a FadeController. SetUp resolves at once without waiting for the fade-in,
 * while PreTearDown returns the fade-out promise so the caller can wait for it.
 */
using System;
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;
using GameClient;

namespace GameClient.Map {
    public class FadeStep : IMapObjectRenderStep {
        public FadeStep() {
        }

        public IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {
            if(!stillValidDelegate()) {
                return Promise.Success;
            }

            FadeController fadeController = loadedObject.GetComponent<FadeController>();
            if(null != fadeController) {
                fadeController.Fade(show: true);
            }
            return Promise.Success;
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject) {

            // Unity's overloaded equality also treats a destroyed GameObject as null, so an
            // already destroyed instance is skipped here and in PreTearDown.
            if(null == loadedObject) {
                return;
            }
            FadeController fadeController = loadedObject.GetComponent<FadeController>();
            if(null != fadeController) {
                fadeController.Fade(show: false);
                fadeController.EndFade();
            }
        }

        public virtual IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            if(null == loadedObject) {
                return Promise.Success;
            }

            FadeController fadeController = loadedObject.GetComponent<FadeController>();
            if(null == fadeController) {
                return Promise.Success;
            }

            // Outside the area of interest the fade-out is skipped and the step resolves
            // immediately.
            if(!MapPresenter.Current.AreaOfInterest.Contains(mapObject.Extents)) {
                return Promise.Success;
            }

            return fadeController.Fade(show: false);
        }
    }
}
