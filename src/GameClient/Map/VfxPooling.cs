/*
 * Defines the attachment point used for visual effects and an abstract pool that hangs pooled
 * effect objects on displayed map objects. Subclasses supply the prefab IDs, the bundle ID for
 * each prefab and the prefab to use for each map object. The base hooks SetUp and TearDown find
 * the IndicatorView for VfxAttachmentPoint on a pooled object and attach it to, or detach it from,
 * the displayed object. Pooled objects sit under a "VFX Pool" object that is created on first use
 * beneath the current MapPresenter.
 */
using System.Collections.Generic;
using UnityEngine;
using GameShared;
using GameShared.Map;

namespace GameClient.Map
{
    // **************************************
    // VfxAttachmentPoint
    // **************************************

    [DisallowMultipleComponent]
    public class VfxAttachmentPoint : AttachmentPoint
    {
        /// <summary>
        /// Names the color used when drawing this point's gizmo.
        /// </summary>
        public override string GetGizmoColorString()
        {
            return "Red";
        }
    }


    // **************************************
    // VfxPool
    // **************************************

    // the pooling for the object
    // handles attaching the spawned vfx object to the displayed map object
    public abstract class VfxPool : MapObjectAttachedObjectPool
    {
        private const string POOLING_PARENT = "VFX Pool";

        /// <summary>
        /// Cached pool parent, created by the first GetPoolingParent call.
        /// </summary>
        protected Transform parentTransform;

        protected abstract override ICollection<DataID> GetAllPrefabIDs();

        protected abstract override string GetBundleID(DataID objectID);

        protected abstract override DataID GetPrefabIDForObject(IMapObject mapObject);

        #region MapObjectAttachedObjectPool Implementation
        protected override void SetUp(GameObject attachedObject, IMapObject mapObject, GameObject displayedObject)
        {
            // A missing IndicatorView yields a null reference here. That failure, like any other
            // exception, is logged and swallowed, so the pool's caller carries on.
            try
            {
                IndicatorView<VfxAttachmentPoint> indicatorView = attachedObject.GetComponent<IndicatorView<VfxAttachmentPoint>>();
                indicatorView.Attach(mapObject, displayedObject);
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to attach {0} to {1}\n{2}", attachedObject.name, displayedObject.name, e);
            }
        }

        protected override void TearDown(GameObject attachedObject)
        {
            try
            {
                IndicatorView<VfxAttachmentPoint> indicatorView = attachedObject.GetComponent<IndicatorView<VfxAttachmentPoint>>();
                indicatorView.Detach();
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to detach {0}\n{1}", attachedObject.name, e);
            }
        }

        protected override GameObject GetPoolingParent()
        {
            // UnityEngine.Object's equality operator also treats a destroyed transform as null, so
            // a destroyed parent is recreated on the next call.
            if (null == parentTransform)
            {
                parentTransform = CreateParentGameObject();
            }

            return parentTransform != null ? parentTransform.gameObject : null;
        }
        #endregion

        private Transform CreateParentGameObject()
        {
            GameObject parent = new GameObject(POOLING_PARENT);
            // MapPresenter.Current must be available at the moment the first parent is created.
            parent.transform.SetParent(global::MapPresenter.Current.transform);
            return parent.transform;
        }
    }
}
