using System;

using UnityEngine;

using Turbine.Threading.Deferrable;

using GameShared;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Finds the tagged game element and highlights it on screen.
    /// elementTag must match a tag exactly.  Use 'hide' to hide the highlight.
    /// </summary>
    class StageHighlightElement : GameShared.ITutorialActionLogic
    {
        /// <summary>
        /// parameters[0] is a tag name, or "hide" in any case.
        /// </summary>
        public void Run(string[] parameters, Action finish)
        {
            string elementTag = parameters[0];

            // The word is checked before any tag lookup, so "hide" itself can never be used as a
            // tag to highlight.
            bool hidePanel = elementTag.Equals("hide", StringComparison.InvariantCultureIgnoreCase);

            // The highlight object may not exist yet, so all the work waits for the deferred call
            // to resolve.
            ScreenHighlight.GetOrCreateDeferred().Then((SharedHighlight) =>
            {
                if (hidePanel)
                {
                    // When hiding, finish waits for the hide animation to complete.
                    SharedHighlight.Hide(true, () =>
                    {
                        finish();
                    });
                   
                }
                else
                {
                    // If no object has this tag, target is null, and the stage finishes without
                    // highlighting anything.
                    GameObject target = GameObject.FindGameObjectWithTag(elementTag);
                    if (target == null)
                    {
                        finish();
                        return;
                    }

                    Camera cameraToUse = GetCameraFromElement(target);

                    // The cast gives null for an object that has no RectTransform.
                    SharedHighlight.SetHighlight(cameraToUse, target.transform as RectTransform, ScreenHighlight.HighlightType.Gold);
                    // When showing, finish runs immediately and does not wait for any animation.
                    finish();
                }
            });

        }

        /// <summary>
        /// Take a GameObject and find its associated camera to use to properly highlight it.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private Camera GetCameraFromElement(GameObject element)
        {
            // Objects on the "UI" layer are drawn by the UI camera. Everything else is drawn by
            // the active game camera.
            if (element.layer == LayerMask.NameToLayer("UI"))
            {
                // The UI camera is always fetched for the Start game mode, whatever the current
                // mode is.
                return CameraCollectionService.Current.GetCamera<UICameraDirector>(eGameMode.Start).ActiveCamera;
            }
            else
            {
                return CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().ActiveCamera;
            }

        }
    }
}
