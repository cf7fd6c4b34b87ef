using GameClient;
using Turbine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Background for the city that fires particles where the user is trying to create
    /// </summary>
    public class CityBackgroundUI : MonoBehaviour, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// any particles that are created will be created at this distance from the camera
        /// </summary>
        private const float distanceFromCamera = 10f;

        /// <summary>
        /// the particles are stored as blanks until we need them and then deactivated
        /// when they are finished
        /// </summary>
        [SerializeField]
        private GameObject tapParticlePrefab;

        /// <summary>
        /// how large the pool of particles is, this is hard capped -- if the pool gets
        /// oversaturated the oldest "particle effect" will be put back into the pool and
        /// deactivated
        /// </summary>
        [SerializeField]
        private int poolSize;

        /// <summary>
        /// the pool we use to get new particles
        /// </summary>
        private GameObjectPool instancePool;

        /// <summary>
        /// the camera director is how we create the real world point of the touch
        /// </summary>
        private GameCameraDirector cameraDirector;

        /// <summary>
        /// show particles when we click it, only once per click, we don't want it to 
        /// drag along
        /// </summary>
        private bool showParticles;

        /// <summary>
        /// lets us know if we are dragging or not.  If we are dragging don't do the 
        /// ontap or show particles action
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// setup our object pool
        /// </summary>
        private void Awake()
        {
            // The pool is built in Awake so it exists before any pointer event can request a
            // particle.
            instancePool = new GameObjectPool(this, true, true, poolSize, true);
        }

        private void Start()
        {
            // The camera is fetched only once, at Start; a camera switched later is not picked up
            // here.
            RefreshCamera();
        }

        public void OnDrag(PointerEventData eventData)
        {
            isDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // A drag ending in a pointer-up swallows that tap and clears the drag flag for the
            // next press.
            if (isDragging)
            {
                isDragging = false;
                return;
            }

            // showParticles is armed only by SelectNull, so a tap fires particles only after the
            // background's select action has run, and at most once.
            if (showParticles)
            {
                // pressPosition is used rather than the release position, so the effect appears
                // where the finger first touched.
                FireParticlesAtPosition(eventData.pressPosition);
                showParticles = false;
            }
        }

        /// <summary>
        /// get the active camera director
        /// </summary>
        private void RefreshCamera()
        {
            this.cameraDirector = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
        }

        /// <summary>
        /// clear the selected building when we click it
        /// </summary>
        public void SelectNull()
        {
            showParticles = true;
            ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedPlatform = null;
        }

        /// <summary>
        /// create a new instance of particles at a position on the screen
        /// </summary>
        /// <param name="pressPosition"></param>
        private void FireParticlesAtPosition(Vector2 pressPosition)
        {
            var particles = instancePool.RequestObject(tapParticlePrefab);
            // The pool can return null, for example when it has no object to hand out; the tap
            // then just shows nothing.
            if (particles == null)
            {
                return;
            }
            // The scale is reset because reused pool objects may keep a changed scale.
            particles.transform.localScale = Vector3.one;
            // The z value of 10 puts the world point that far in front of the camera, so the
            // effect sits at a fixed depth.
            Vector3 vec3 = cameraDirector.ActiveCamera.ScreenToWorldPoint(new Vector3(pressPosition.x, pressPosition.y, distanceFromCamera));
            particles.transform.position = vec3;
        }
    }
}
