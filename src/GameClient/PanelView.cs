/*
 * Base panel component that tracks whether a panel is showing and toggles its GameObject,
 * optionally through an IPanelTransition on the same object. Show activates the object before the
 * transition runs, while Hide deactivates it only after the transition's promise resolves. Both
 * flip the showing flag immediately. When the panel is already in the target state, they just run
 * the callback and return a resolved promise.
 */
using System;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient {
    // Every panel must have this component
    public class PanelView : NotificationMonoBehaviour {
        #region Fields
        protected PanelOptions _instancePanelOptions;
        protected PanelConfig _panelConfig;
        /// <summary>
        /// Looked up lazily by Transitioner. A null result is looked up again on each access, and
        /// while it stays null, show and hide take effect immediately.
        /// </summary>
        protected IPanelTransition _transition;
        /// <summary>
        /// Set at the start of Show or Hide rather than on completion, so a repeated call during a
        /// transition is treated as already done.
        /// </summary>
        protected bool _isShowing = false;
        #endregion

        #region Bindable Properties
        public PanelOptions InstancePanelOptions {
            get { return _instancePanelOptions; }
            set { SetProperty(ref _instancePanelOptions, value); }
        }
        public PanelConfig PanelConfig {
            get { return _panelConfig; }
            set { SetProperty(ref _panelConfig, value); }
        }
        //panel transition type: How to move in and out.
        public IPanelTransition Transitioner {
            get {
                if (_transition == null) {
                    _transition = GetComponent<IPanelTransition>();
                }
                return _transition;
            }
        }
        public bool IsShowing { get { return _isShowing; } }
        #endregion
        #region Utilities
        [ContextMenu("Toggle")]
        public void Toggle() {
            if (IsShowing) {
                Hide();
            }
            else {
                Show();
            }
        }
        #endregion
        #region PanelTransition Methods - Show
        public virtual IPromise Show() {
            return Show(true, null);
        }
        public virtual IPromise Show(bool animate, Action onDidShow) {
            if (!_isShowing) {
                _isShowing = true;
                if (animate && Transitioner != null) {
                    // Any running transition is completed first, so its promise resolves before
                    // the new one starts.
                    Transitioner.ForceComplete();
                    // The object is activated before TransitionShow so the transition can run on
                    // it; coroutines, for instance, cannot start on an inactive object.
                    gameObject.SetActive(true);

                    // onDidShow runs only after the transition's promise succeeds.
                    return Transitioner.TransitionShow().Then(() => {
                        if (onDidShow != null) {
                            onDidShow();
                        }
                    });
                }
                else {
                    // Even without animation, a pending transition is completed so its promise
                    // does not stay open.
                    if (Transitioner != null) {
                        Transitioner.ForceComplete();
                    }
                    gameObject.SetActive(true);
                    if (onDidShow != null) {
                        onDidShow();
                    }
                    return Promise.FromSuccess();
                }
            }
            else {
                if (onDidShow != null) {
                    onDidShow();
                }
                return Promise.FromSuccess();
            }
        }
        #endregion
        #region PanelTransition Methods - Hide
        public virtual IPromise Hide() {
            return Hide(true, null);
        }

        public virtual IPromise Hide(bool animate, Action onDidHide) {
            if (_isShowing) {
                _isShowing = false;
                if (animate && Transitioner != null) {
                    // Deactivation waits for the hide transition so the panel stays visible while
                    // it plays. Unlike Show, no ForceComplete is called first.
                    return Transitioner.TransitionHide().Then(() => {
                        gameObject.SetActive(false);
                        if (onDidHide != null) {
                            onDidHide();
                        }

                    });
                }
                else {
                    gameObject.SetActive(false);
                    if (onDidHide != null) {
                        onDidHide();
                    }
                    return Promise.FromSuccess();
                }
            }
            else {
                if (onDidHide != null) {
                    onDidHide();
                }
                return Promise.FromSuccess();
            }
        }
        #endregion
        #region Panel Show/Hide Handlers
        //Meant to be overrode by classes inheriting from PanelView
        public virtual void WillShow() { }
        public virtual void DidShow() { }
        public virtual void WillHide() { }
        public virtual void DidHide() { }
        #endregion
    }
}
