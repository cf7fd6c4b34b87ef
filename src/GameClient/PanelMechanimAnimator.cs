/*
 * Drives panel show and hide through an Animator. A transition fires an optional trigger, then a
 * coroutine waits until the layer's current or next state is the named target state. It then waits
 * for that state's length before resolving the promise. Only one transition is tracked at a time.
 * Each new transition, and OnDisable, calls ForceComplete, which resolves the pending promise and
 * stops the coroutine.
 */
using System.Collections;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient {
    /// <summary>
    /// Animates panel using an Animator
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class PanelMechanimAnimator : MonoBehaviour, IPanelTransition {
        #region Fields
        private Animator _animator;
        [Header("Show")]
        public string showTrigger;
        public string showStateName;
        [Header("Hide")]
        public string hideTrigger;
        public string hideStateName;
        [Header("Layer")]
        public int layerIndex;

        private Turbine.Logging.ILogger _logger;
        #endregion

        private Deferred transitionDeferred;
        private Coroutine transitionCoroutine;
        #region Fields - Animation Methods
        public Animator Animator {
            get {
                if (_animator == null) {
                    _animator = GetComponent<Animator>();
                }
                return _animator;
            }
        }
        private Turbine.Logging.ILogger Logger {
            get {
                if (_logger == null) {
                    _logger = LogManager.Current.GetLogger<PanelMechanimAnimator>();
                }
                return _logger;
            }
        }
        #endregion

        #region IPanelTransition
        public bool AlwaysAnimate {
            get {
                return true;
            }
        }
        #endregion
        #region UnityBehaviour
        /// <summary>
        /// Coroutines stop when the object is disabled, so the pending promise is resolved here
        /// rather than left waiting.
        /// </summary>
        void OnDisable() {
            ForceComplete();
        }
        #endregion
        #region IPanelTransition
        public void ForceComplete() {
            // A pending transition is resolved as a success and dropped before its coroutine is
            // stopped.
            if (transitionDeferred != null && transitionDeferred.Promise.IsPending) {
                transitionDeferred.Succeed();
                transitionDeferred = null;
            }
            if (transitionCoroutine != null) {
                StopCoroutine(transitionCoroutine);
                transitionCoroutine = null;
            }
        }
        public IPromise TransitionHide() {
            return Transition(hideTrigger, hideStateName);
        }

        public IPromise TransitionShow() {
            return Transition(showTrigger, showStateName);
        }

        IPromise Transition(string triggerName, string targetStateName) {
            ForceComplete();

            // Fire trigger
            if (!string.IsNullOrEmpty(triggerName)) {
                // A null or empty trigger name skips firing, but the wait for the target state
                // still runs.
                Animator.SetTrigger(triggerName);
            }

            // Find next animator state
            if (Animator.HasState(layerIndex, Animator.StringToHash(targetStateName)) == false) {
                // A state missing from the layer is logged and treated as an immediate success, so
                // the panel is not blocked.
                Logger.Error("State {0} on layer {1} for {2} panel transition does not exist", targetStateName, layerIndex, name);
                return Promise.FromSuccess();
            }

            // Wait for animation to complete
            transitionDeferred = new Deferred();
            // The coroutine must start after the Deferred exists, because its loop reads
            // transitionDeferred.
            transitionCoroutine = StartCoroutine(WaitForAnimationToFinish(targetStateName));

            // Return promise
            return transitionDeferred.Promise;
        }

        IEnumerator WaitForAnimationToFinish(string stateName) {
            // Matching uses short name hashes, so stateName is the bare state name without a layer
            // path.
            var targetStateId = Animator.StringToHash(stateName);
            AnimatorStateInfo? targetStateInfo = null;

            // Wait until the transition enters the target state
            while (targetStateInfo.HasValue == false && transitionDeferred.Promise.IsPending) {
                // Once per frame, checks the current state and then the state being transitioned
                // into. The loop ends when one matches or when the transition has been completed
                // elsewhere.
                var stateInfo = Animator.GetCurrentAnimatorStateInfo(layerIndex);
                if (stateInfo.shortNameHash == targetStateId) {
                    targetStateInfo = stateInfo;
                    break;
                }
                stateInfo = Animator.GetNextAnimatorStateInfo(layerIndex);
                if (stateInfo.shortNameHash == targetStateId) {
                    targetStateInfo = stateInfo;
                    break;
                }
                yield return null;
            }

            // Wait until the transition completes
            yield return new WaitForSeconds(targetStateInfo.Value.length);

            // ForceComplete may have resolved or cleared the Deferred during the wait, so it is
            // checked again before resolving.
            if (transitionDeferred != null && transitionDeferred.Promise.IsPending) {
                transitionDeferred.Succeed();
            }

            // Clears the handle so ForceComplete does not try to stop a coroutine that has already
            // finished.
            transitionCoroutine = null;
        }
        #endregion
    }
}
