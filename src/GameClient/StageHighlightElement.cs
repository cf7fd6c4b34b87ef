using System;
using GameShared;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Json;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.Events;
using UnityEngine.UI;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// This is a client logic that is used to place a highlight on
    /// the screen.  There are two modes to it: highlight on / highlight off,
    /// as well as add a non-blocking setting.
    /// </summary>
    internal class StageHighlightElement : IClientActionLogic
    {
        private ILogger Logger = LogManager.GetLogger<StageHighlightElement>();

        /// <inheritdoc />
        public void Run(string[] parameters, IDependencyRegistration dependencyRegistration, Action finish)
        {
            // Options can appear in any position and match without regard to case. When showing a
            // highlight, parameters[0] is always read as the tag, so the tag must come first.
            bool hideHighlight = false;
            bool blockScreen = true;

            // Check for dialog options
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (parameters[i].ToLower())
                {
                    case ("hide"):
                        {
                            hideHighlight = true;
                            break;
                        }
                    case ("nonblocking"):
                        {
                            blockScreen = false;
                            break;
                        }
                }
            }

            ScreenHighlight highlightPanel = null;
            ScreenHighlight.GetOrCreateDeferred().Then((panel) =>
            {
                highlightPanel = panel;

                if (hideHighlight)
                {
                    // Hiding releases this step's dependency and unhooks OnHighlightHide first, so
                    // this deliberate hide does not halt the tutorial.
                    dependencyRegistration.DeregisterDependency(this);
                    highlightPanel.OnHide -= OnHighlightHide;
                    highlightPanel.Hide(true, () =>
                    {
                        finish();
                    });
                }
                else
                {
                    string tag = parameters[0];
                    var go = GameObject.FindGameObjectWithTag(tag);
                    if (go == null)
                    {
                        // These throws happen inside Then, so the Catch below logs them, hides any
                        // panel and still finishes the step.
                        throw new NullReferenceException("Unable to find object with tag of " + tag);
                    }

                    var rectTransform = go.transform as RectTransform;
                    if (rectTransform == null)
                    {
                        throw new ArgumentException("Attempting to highlight GameObject with tag of " + tag +
                                                    ", but it's not a RectTransform.");
                    }

                    // The unsubscribe before subscribing keeps only one handler attached when the
                    // step runs more than once on the same panel.
                    dependencyRegistration.RegisterDependency(this);
                    highlightPanel.OnHide -= OnHighlightHide;
                    highlightPanel.OnHide += OnHighlightHide;

                    try
                    {
                        // If the target can't be placed, an InvalidOperationException is raised.
                        // The fallback below scrolls the nearest parent ScrollRect and tries once
                        // more.
                        highlightPanel.SetHighlightTarget(rectTransform, ScreenHighlight.HighlightType.Gold, blockScreen);
                    }
                    catch (InvalidOperationException e)
                    {
                        // Attempt to scroll to it, often is due to a dereferenced element.
                        // Use this strategy to see if we need to scroll to an element first
                        // before highlight a given element.
                        Logger.Warn("Unable to find element that we want to highlight, will attempt to find and scroll to it.");
                        var scrollRectParent = go.GetComponentInParent<ScrollRect>();
                        if (scrollRectParent == null)
                        {
                            Logger.Warn("Attempt to highlight element failed: Unable to find parenting scroll rect");
                            // Without a parent ScrollRect, the original error goes on to the Catch
                            // handler.
                            throw e;
                        }

                        // Store old content anchored position, so in we fail
                        // we can reset it back to where it was.
                        var prevScrollPosition = scrollRectParent.content.anchoredPosition;

                        try
                        {
                            AttemptScrollToVisibility(rectTransform, scrollRectParent);

                            highlightPanel.SetHighlightTarget(rectTransform, ScreenHighlight.HighlightType.Gold, blockScreen);
                        }
                        catch
                        {
                            // Puts the scroll position back so a failed retry leaves the list as
                            // it was, then rethrows the first error instead of the retry's.
                            scrollRectParent.content.anchoredPosition = prevScrollPosition;

                            // Failed, so we need to rethrow our initial error, otherwise
                            // it'll be lost.
                            throw e;
                        }
                    }

                    finish();
                }
            }).Catch((ex) =>
            {
                // This also catches failures while showing a highlight, not only while hiding one.
                Logger.Info("Attempt to hide highlight in tutorial failed: {0}", ex);

                if (highlightPanel != null)
                {
                    highlightPanel.OnHide -= OnHighlightHide;
                    highlightPanel.Hide();
                }

                finish();
            });
        }

        /// <summary>
        /// Given the destination rect transform and the scroll rect that is the parent, attempt to move the
        /// scrollrect's content so that the rect transform is visible
        /// </summary>
        private void AttemptScrollToVisibility(RectTransform rectTransform, ScrollRect parentScrollRect)
        {
            var originalPosition = parentScrollRect.content.anchoredPosition;
            var newAnchoredPosition = originalPosition;
            var focusOffsetFromEdge = Vector2.zero;

            // Moves the target's rect into the viewport's local space so its edges can be compared
            // with the viewport rect.
            Rect convertedRect = ConverterUtils.TransformRect(rectTransform, rectTransform.rect);
            convertedRect = ConverterUtils.InverseTransformRect(parentScrollRect.viewport, convertedRect);

            if (parentScrollRect.vertical)
            {
                // Only one axis is adjusted. A vertical ScrollRect scrolls on y, and any other
                // ScrollRect is treated as horizontal.
                var elementBelowBottom = convertedRect.position.y < originalPosition.y;

                if (elementBelowBottom)
                {
                    // Target is below the bottom edge, center at the bottom

                    // Position our new anchored position to be content's old anchored position and
                    // adding the distance between the bottom of the destination and the bottom of 
                    // the viewport.  We will also comensate for the element's anchored point.
                    newAnchoredPosition = new Vector2(
                        originalPosition.x,
                        originalPosition.y -
                        (convertedRect.yMin - parentScrollRect.viewport.rect.yMin));

                    // Since we can't have the element center on the edge
                    // we need to provide an amount of room from the edge.  Because
                    // we are talking about relatively small visibility regions, I'm
                    // going to have a really safe 5% (arbitrary choosen value) seen
                    // from the bottom.  We also want to limit this buffer room to 25px
                    // because that's really all we need
                    focusOffsetFromEdge = new Vector2(
                        0,
                        Mathf.Min(parentScrollRect.viewport.rect.height * 0.05f, 25f)
                        );
                }
                else
                {
                    // Do the reverse for the illicit portion of the above.
                    newAnchoredPosition = new Vector2(
                        originalPosition.x,
                        originalPosition.y - 
                        (convertedRect.yMax - parentScrollRect.viewport.rect.yMax));

                    // Margin from the edge is 5% of the viewport height, capped at 25. For
                    // example, a 300 high viewport gives 15, and a 1000 high one gives 25. Its
                    // sign pushes the target inward from the edge it was aligned to.
                    focusOffsetFromEdge = new Vector2(
                        0,
                        -Mathf.Min(parentScrollRect.viewport.rect.height * 0.05f, 25f)
                        );
                }
            }
            else
            {
                var elementLeftOfLeft = convertedRect.position.x < originalPosition.x;

                if (elementLeftOfLeft)
                {
                    // Target is left of the left edge, center at the left
                    newAnchoredPosition = new Vector2(
                        originalPosition.x - 
                        (convertedRect.xMin - parentScrollRect.viewport.rect.xMin), 
                        originalPosition.y);
                    // Height is used here even on the horizontal axis, so the margin follows the
                    // viewport height.
                    focusOffsetFromEdge = new Vector2(
                        Mathf.Min(parentScrollRect.viewport.rect.height * 0.05f, 25f), 
                        0);
                }
                else
                {
                    // Do the reverse for the illicit portion of the above.
                    newAnchoredPosition = new Vector2(
                        originalPosition.x - 
                        (convertedRect.xMax - parentScrollRect.viewport.rect.xMax),
                        originalPosition.y);

                    focusOffsetFromEdge = new Vector2(
                        -Mathf.Min(parentScrollRect.viewport.rect.height * 0.05f, 25f), 
                        0);
                }
            }

            // The new position is not clamped to the content bounds.
            newAnchoredPosition += focusOffsetFromEdge;

            parentScrollRect.content.anchoredPosition = newAnchoredPosition;

            Logger.Info("Trying to re-present the highlight at {0}", newAnchoredPosition);
        }

        /// <summary>
        /// An outside hide of the highlight, such as the player dismissing it, halts all tutorial
        /// operations.
        /// </summary>
        private void OnHighlightHide()
        {
            ServiceProvider.Current.GetRequiredService<TutorialService>().ForceHaltOperations();
        }

        /// <inheritdoc />
        public void Cleanup(Action finish)
        {
            ScreenHighlight.GetOrCreateDeferred().Then((highlightPanel) =>
            {
                highlightPanel.OnHide -= OnHighlightHide;
                // Unhooking before Hide keeps cleanup from triggering ForceHaltOperations. Always
                // makes sure finish runs even if the panel lookup fails.
                highlightPanel.Hide();
            }).Always((ex) =>
            {
                finish();
            });
        }
    }
}
