/*
 * A panel transition that waits on registered tweens. Show or hide starts the matching transition
 * on every registered AbstractTween, then returns a promise that resolves once all of their
 * promises have. With no tweens registered, it succeeds at once.
 */
using System.Collections.Generic;
using Turbine.Threading.Deferrable;
using UnityEngine;

public class PanelTweener : MonoBehaviour, GameClient.IPanelTransition {
    protected bool alwaysAnimate;
    /// <summary>
    /// The list allows duplicates: a tween registered twice is transitioned twice, and
    /// UnRegisterTween removes only one entry.
    /// </summary>
    private List<AbstractTween> waitOnTweens = new List<AbstractTween>();

    #region IPanelTransition
    public bool AlwaysAnimate {
        get { return alwaysAnimate; }
    }
    public IPromise TransitionShow() {
        return Animate(true);
    }

    public IPromise TransitionHide() {
        return Animate(false);
    }
    #endregion

    public void RegisterTween(AbstractTween tween) {
        waitOnTweens.Add(tween);
    }

    public void UnRegisterTween(AbstractTween tween) {
        waitOnTweens.Remove(tween);
    }

    private IPromise Animate(bool showing) {
        if (waitOnTweens.Count == 0) {
            return Promise.Success;
        }
        var promiseArray = GeneratePromiseList(showing);
        return Deferred.WhenAll(promiseArray);
    }

    private IPromise[] GeneratePromiseList(bool showing) {
        // Returns null for an empty list, but Animate returns early before calling here in that
        // case.
        if (waitOnTweens.Count == 0) {
            return null;
        }

        var promiseArray = new IPromise[waitOnTweens.Count];
        for (int i = 0; i < waitOnTweens.Count; i++) {
            if (showing) {
                promiseArray[i] = waitOnTweens[i].TransitionShow();
            } else {
                promiseArray[i] = waitOnTweens[i].TransitionHide();
            }
        }
        return promiseArray;
    }
    #region IPanelTransition
    public void ForceComplete() {
    }
    #endregion
}
