/*
 * Plays a legacy Animation clip for panel show and hide by stepping its time by hand each frame,
 * rather than letting the component run on its own. TransitionShow or TransitionHide creates a
 * Deferred, and StartAnimation sets the clip, speed, direction and start time. Update then
 * advances time through UpdateAnimation, and FinishAnimation resolves the Deferred. The Animation
 * component stays disabled between samples, so only SampleAnimation moves the pose. This behaviour
 * is enabled by each start and disables itself on the first Update after finishing, so Update only
 * does work while an animation is active.
 */
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient {
    /// <summary>
    /// Animates panel when PanelView state changes.
    /// </summary>
    [RequireComponent(typeof(Animation), typeof(PanelView))]
    public class PanelAnimator : MonoBehaviour, IPanelTransition {
        #region Fields
        private Animation _animation;
        [Header("Show")]
        [SerializeField]
        private AnimationClip showAnimation;
        [SerializeField]
        private bool _alwaysAnimate;
        [Header("Hide")]
        [SerializeField]
        private AnimationClip hideAnimation;
        /// <summary>
        /// True from StartAnimation until FinishAnimation; Update and OnEnable read it.
        /// </summary>
        private bool _animating;
        #endregion
        #region Fields - Utilities
        /// <summary>
        /// The Deferred behind the latest transition's promise. If a new transition starts while
        /// one is running, the old Deferred is resolved first, so its caller is released.
        /// </summary>
        private Deferred cachedDeferred;
        #endregion
        #region #Fields - Animation
        public enum AnimationDirection { Forward = 1, Reverse = -1 };
        [SerializeField]
        AnimationDirection showAnimationDirection = AnimationDirection.Forward;
        [SerializeField]
        float showSpeed = 1f;
        /// <summary>
        /// speed, time and direction describe the running animation. StartAnimation copies them
        /// from the show or hide settings.
        /// </summary>
        float speed = 1f;
        [SerializeField]
        AnimationDirection hideAnimationDirection = AnimationDirection.Forward;
        [SerializeField]
        float hideSpeed = 1f;
        float time = 0f;
        AnimationDirection direction = AnimationDirection.Forward;
        #endregion

        #region Animation Methods
        public Animation Animation {
            get {
                if (_animation == null) {
                    _animation = GetComponent<UnityEngine.Animation>();
                }
                return _animation;
            }
        }
        #endregion
        #region IPanelTransition
        public bool AlwaysAnimate {
            get {
                return _alwaysAnimate;
            }
        }

        public virtual IPromise TransitionShow() {
            // With no show clip or no Animation component, the show completes at once.
            if (showAnimation == null || Animation == null) {
                return Promise.Success;
            }
            else {
                //Setup the deferred which will be completed when the animation
                //has completed or if it's interupted.
                if (_animating) {
                    // Interrupting a running animation resolves its promise before the new
                    // Deferred replaces it.
                    FinishAnimation();
                }
                cachedDeferred = new Deferred();
                if (showAnimationDirection == AnimationDirection.Forward) {
                    StartAnimation(showAnimation, 0, showSpeed, showAnimationDirection);
                } else {
                    // Reverse playback starts at the clip end. For example, a 0.5 s clip starts at
                    // time 0.5 and counts down to 0.
                    StartAnimation(showAnimation, showAnimation.length, showSpeed, showAnimationDirection);
                }

                return cachedDeferred.Promise;
            }
        }

        public virtual IPromise TransitionHide() {
            // Same flow as TransitionShow, using the hide clip, speed and direction.
            if (hideAnimation == null || Animation == null) {
                return Promise.Success;
            }
            else {
                //Setup the deferred which will be completed when the animation
                //has completed or if it's interupted.
                if (_animating) {
                    FinishAnimation();
                }
                cachedDeferred = new Deferred();
                if (hideAnimationDirection == AnimationDirection.Forward) {
                    StartAnimation(hideAnimation, 0, hideSpeed, hideAnimationDirection);
                } else {
                    StartAnimation(hideAnimation, hideAnimation.length, hideSpeed, hideAnimationDirection);
                }

                return cachedDeferred.Promise;
            }
        }
        #endregion

        #region UnityBehaviour
        protected virtual void OnEnable() {
            // Restarts the clip's play state when the object is re-enabled while a transition is
            // still in progress.
            if (_animating && !Animation.isPlaying) {
                Animation.Play();
            }
        }

        protected virtual void Start() {
            //make sure the starting animation frame is correct.
            SampleAnimation(0f);
        }

        protected virtual void Update() {
            // Once no animation is running, disabling the behaviour stops further Update calls
            // until StartAnimation enables it again.
            if (_animating) {
                UpdateAnimation();
            }
            else {
                // stop being updated
                enabled = false;
            }
        }
        #endregion
        #region Animation Methods
        /// <summary>
        /// Advances on the animation by delta time.
        /// </summary>
        private void UpdateAnimation() {
            // Time is clamped to the clip range before sampling. For example, speed 2 with a 0.02
            // s frame adds 0.04 per frame, so a 1 s clip finishes after 25 frames.
            if (direction == AnimationDirection.Forward) {
                time += Time.deltaTime * speed;
                if (time > Animation.clip.length) {
                    time = Animation.clip.length;
                }
            } else {
                time -= Time.deltaTime * speed;
                if (time < 0) {
                    time = 0;
                }
            }
            SampleAnimation(time);
            
            // Completion is checked after sampling, so the final pose is shown before the promise
            // resolves.
            if (direction == AnimationDirection.Forward) {
                if (time >= Animation.clip.length) {
                    FinishAnimation();
                }
            } else {
                if (time <= 0) {
                    FinishAnimation();
                }
            }
        }

        /// <summary>
        /// Samples the animation.
        /// </summary>
        protected void SampleAnimation(float t) {
            // The component is enabled only for the Sample call and then disabled again, so Unity
            // does not advance the clip by itself between frames.
            Animation.enabled = true;
            // Every state in the component gets the same time, not just the current clip.
            foreach (AnimationState state in Animation) {
                state.time = t;
            }
            Animation.Sample();
            Animation.enabled = false;
        }

        /// <summary>
        /// Starts an animation.
        /// </summary>
        /// <param name='clip'>
        /// The animaiton to play.
        /// </param>
        /// <param name='startTime'>
        /// Start time.
        /// </param>
        /// <param name='animationSpeed'>
        /// Animation speed.
        /// </param>
        protected void StartAnimation(AnimationClip clip, float startTime, float animationSpeed, AnimationDirection animationDirection) {
            // Any running animation is finished first, which resolves whatever Deferred is
            // current.
            if (_animating) {
                FinishAnimation();
            }

            speed = animationSpeed;
            _animating = true;
            enabled = true;
            time = startTime;
            direction = animationDirection;
            Animation.clip = clip;
            Animation.enabled = true;
            // Play makes the clip's state active. The enabled flag is turned off right afterwards
            // so playback does not run on its own.
            if (!Animation.IsPlaying(clip.name)) {
                Animation.Play(clip.name, PlayMode.StopAll);
            }
            Animation.enabled = false;

            // Samples immediately so the first visible pose matches startTime.
            SampleAnimation(time);
        }
        /// <summary>
        /// Ends the current transition at its current pose and resolves its promise, without
        /// jumping to the last frame.
        /// </summary>
        public void ForceComplete() {
            FinishAnimation();
        }
        /// <summary>
        /// Finishes the animation.
        /// </summary>
        protected void FinishAnimation() {
            _animating = false;
            // Checking IsSucceeded stops a second finish from resolving the same Deferred twice.
            if (cachedDeferred != null && !cachedDeferred.Promise.IsSucceeded) {
                cachedDeferred.Succeed();
            }
        }
        #endregion
    }
}
