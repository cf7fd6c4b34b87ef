/*
 * Base class for indicators that follow a map object. Attach records the object, binds Position to
 * an attachment point on its visual, and registers any FadeController with the visibility
 * controller; Detach reverses these steps. OnDestroy runs Detach and then disposes the bindings.
 * Setting MapObject calls the subclass's HandleMapObjectChanged.
 */
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine;
using Turbine.Unity;
using GameClient.Map;
using Turbine.Bindings;
using Turbine.Logging;
using GameShared.Player;
using GameShared.Map;

namespace GameClient.Map
{
    public abstract class IndicatorViewBase : NotificationMonoBehaviour
    {
        private BindingsCollection bindings;

        private IMapObject mapObject;
        private FadeController fade;
        private static readonly Quaternion FIXED_ROTATION = Quaternion.identity;

        /// <summary>
        /// Registered key by which subclasses look up the Position binding in order to swap its
        /// source.
        /// </summary>
        public static readonly IBindingTarget PositionProperty = PropertyBindingTarget.Register<IndicatorViewBase>("Position");
        Vector3 position = Vector3.zero;

        protected BindingsCollection Bindings
        {
            get
            {
                if (bindings == null)
                {
                    bindings = new BindingsCollection(this);
                    // The binding starts with a null source; BindToAttachmentPoint supplies one,
                    // and the source's Position value then feeds this view's Position.
                    bindings.SetBinding(PositionProperty, Binding.Create(null, "Position"));
                }
                return bindings;
            }
        }

        /// <summary>
        /// Every subclass logs under the LevelIndicatorView category.
        /// </summary>
        protected static ILogger Log { get { return LogManager.GetLogger<LevelIndicatorView>(); } }

        public IMapObject MapObject
		{
            get
            {
                return mapObject;
            }
            private set
            {
                // HandleMapObjectChanged runs when the value changes, including when Detach sets
                // it to null.
                SetProperty(ref this.mapObject, value, "MapObject", HandleMapObjectChanged);
            }
		}

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                SetProperty(ref position, value, "Position");
            }
        }

        public virtual void Attach(IMapObject mapObject, GameObject visualObject)
        {
            MapObject = mapObject;
            BindToAttachmentPoint(visualObject);

            // Stored so that Detach removes the view from the visibility controller only if it was
            // registered here.
            fade = GetComponent<FadeController>();

            if (null != fade)
            {
                IndicatorViewVisibilityController.Current.AddIndicatorView(this, fade);
            }
        }

        public virtual void Detach()
        {
            // Removal is skipped when the controller no longer exists or when Attach found no
            // FadeController.
            if (IndicatorViewVisibilityController.Current != null && fade != null)
            {
                IndicatorViewVisibilityController.Current.RemoveIndicatorView(this);
            }
            BindToAttachmentPoint(null);
            MapObject = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Detach();
            if (bindings != null)
            {
                bindings.Dispose();
                bindings = null;
            }
        }

        public void Start()
        {
            FixRotation();
        }

        void FixRotation()
        {
            // Resets local rotation once at Start, so the indicator does not inherit a tilt from
            // its parent.
            transform.localRotation = FIXED_ROTATION;
        }

        public abstract void BindToAttachmentPoint(GameObject visualObject);

        protected abstract void HandleMapObjectChanged();
    }
}
