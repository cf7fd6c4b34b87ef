/*
 * Hides the HUD panel by playing the HUD controller's fade-out and deactivating the object only in
 * its completion callback.
 */
using Turbine.Threading.Deferrable;
using System;
using UnityEngine;
using GameClient;


public class HUDPanelView : PanelView
{
    [SerializeField]
    protected HUDController hudController;

    public override IPromise Hide(bool animate, Action onDidHide)
    {
        if (_isShowing)
        {
            _isShowing = false;

            hudController.Animate(false, true, () =>
            {
                // wait for fade-out animation to complete before deactivating panel
                if (!_isShowing)
                {
                    // Guarded because the panel may be shown again during the fade, in which case
                    // it stays active.
                    gameObject.SetActive(false);
                }

                if (onDidHide != null)
                {
                    onDidHide();
                }
            });
        }
        else if (onDidHide != null)
        {
            onDidHide();
        }

        // Resolves at once rather than when the fade ends; use onDidHide to wait for the fade.
        return Promise.FromSuccess();
    }


}
