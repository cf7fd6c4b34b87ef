/*
 * Attaches a pooled companion object to a map object's loaded instance and fades it along with the
 * object's lifecycle. SetUp asks the pool for an attachment and fades it in. PreTearDown fades it
 * out while it is still visible. TearDownImmediate detaches it and ends any fade. The pool is the
 * shared state: TryGetAttachedObject is how the two tear-down calls find what SetUp attached.
 */
using System;
using UnityEngine;
using Turbine.Threading.Deferrable;
using GameShared.Map;

namespace GameClient.Map {
    public class AttachedObjectPoolStep : IMapObjectRenderStep {
        private MapObjectAttachedObjectPool attachedObjectPool;

        public AttachedObjectPoolStep(MapObjectAttachedObjectPool attachedObjectPool) {
            this.attachedObjectPool = attachedObjectPool;
        }

        public virtual IPromise SetUp(IMapObject mapObject, GameObject loadedObject, Func<bool> stillValidDelegate) {

            // Validity is checked before the pool call and again in the continuation, because the
            // map object can be invalidated while the attachment is pending; a late result is then
            // detached at once instead of staying on a discarded object.
            if(!stillValidDelegate()) {
                return Promise.Success;
            }
            return attachedObjectPool.Attach(mapObject, loadedObject).Then(attachedObject => {

                if(!stillValidDelegate()) {
                    TearDownImmediate(mapObject, loadedObject);
                    return;
                }
                FadeController fadeController = attachedObject.GetComponent<FadeController>();
                // The promise returned by SetUp does not wait for this fade-in.
                if(null != fadeController && !fadeController.StartFadedOut) {
                    fadeController.Fade(show: true);
                }
            });
        }

        public IPromise PreTearDown(IMapObject mapObject, GameObject loadedObject) {
            GameObject attachedObject;
            if(!attachedObjectPool.TryGetAttachedObject(mapObject, out attachedObject)) {
                return Promise.Success;
            }

            if(!attachedObject.activeInHierarchy) {
                return Promise.Success;
            }

            FadeController fadeController = attachedObject.GetComponent<FadeController>();
            if(null == fadeController) {
                return Promise.Success;
            }

            // Outside the area of interest the step resolves at once, so off-screen attachments
            // skip the fade-out animation.
            if(!MapPresenter.Current.AreaOfInterest.Contains(mapObject.Extents)) {
                return Promise.Success;
            }
            return fadeController.Fade(show: false);
        }

        public void TearDownImmediate(IMapObject mapObject, GameObject loadedObject) {
            GameObject attachedObject;
            if(!attachedObjectPool.TryGetAttachedObject(mapObject, out attachedObject)) {
                // Returning here when nothing is attached makes a second call a no-op; otherwise
                // the detach happens before EndFade.
                return;
            }
            attachedObjectPool.Detach(mapObject);
            FadeController fadeController = attachedObject.GetComponent<FadeController>();
            if(null != fadeController) {
                fadeController.EndFade();
            }
        }
    }
}
