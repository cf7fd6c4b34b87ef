/*
 * Shows a harvest bubble over a building when the building has no production model, its next
 * harvest time has passed, and no harvest is pending. Setting NextHarvestTime, enabling the object
 * and Start each restart one coroutine. The coroutine updates the bubble at once and again when
 * that time is reached. A click clears the building selection and starts a harvest, and the
 * harvest callback clears the pending flag. The city camera director's toggle event shows or hides
 * the whole canvas through its alpha.
 */
using GameShared;
using System;
using System.Collections;
using UnityEngine;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    public class Bubbler : MonoBehaviour
    {
        private static Turbine.Logging.ILogger Log = LogManager.Current.GetLogger<Bubbler>();

        [SerializeField]
        private GameObject bubbleObject = null;

        [SerializeField]
        private ScaleTween scaleTween = null;

        [SerializeField]
        private float waveMultiplier = 0;

        public BuildingModelEntry BuildingEntry { get; set; }

        private CanvasGroup canvas;
        private GameCameraDirector cameraDirector;

        /// <summary>
        /// The default DateTime is the minimum value, so until it is set any current time counts as
        /// past due.
        /// </summary>
        private DateTime nextHarvestTime = new DateTime();
        public DateTime NextHarvestTime
        {
            get { return nextHarvestTime; }
            set
            {
                nextHarvestTime = value;
                BeginBubbleDisplayCoroutine();
            }
        }

        private bool pendingHarvest;

        private Coroutine displayCoroutine;

        private bool ShouldShowBubble()
        {
            // Without a time service the bubble stays hidden.
            if (DateTimeService.Current == null)
            {
                return false;
            }

            // BuildingEntry must be set before this is called.
            return null == BuildingEntry.ProductionModel && DateTimeService.Current.UtcNow > NextHarvestTime && !pendingHarvest;
        }

        void Awake()
        {
            // The bubble starts hidden until the first check.
            bubbleObject.SetActive(false);

            canvas = GetComponent<CanvasGroup>();

            if (canvas == null)
            {
                Log.Error("Cannot find canvas");
            }

            if (scaleTween != null)
            {
                // Offsetting the tween by horizontal position times the multiplier makes bubbles
                // at different x positions move out of phase.
                scaleTween.SetOffset(transform.position.x * waveMultiplier);
            }
        }

        private void OnEnable()
        {
            // The guard is needed because ShouldShowBubble dereferences BuildingEntry, which may
            // not be set yet on the first enable.
            if (BuildingEntry != null)
            {
                BeginBubbleDisplayCoroutine();
            }
        }

        private void Start()
        {
            cameraDirector = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
            cameraDirector.ToggleUIElementsAction += SetVisibility;
            BeginBubbleDisplayCoroutine();
        }

        private void OnDestroy()
        {
            // The event unsubscribe is skipped outside play mode.
            if (!Application.isPlaying)
            {
                return;
            }

            if (cameraDirector != null)
            {
                cameraDirector.ToggleUIElementsAction -= SetVisibility;
            }
        }

        private void BeginBubbleDisplayCoroutine()
        {
            // Stopping the previous coroutine keeps only one timer running per bubble.
            if (displayCoroutine != null)
            {
                StopCoroutine(displayCoroutine);
            }

            // StartCoroutine needs an active component; if inactive, OnEnable starts the coroutine
            // later.
            if (!isActiveAndEnabled)
            {
                return;
            }

            displayCoroutine = StartCoroutine(BubbleDisplayCoroutine());
        }

        public IEnumerator BubbleDisplayCoroutine()
        {
            ShowBubble(ShouldShowBubble());

            // When the harvest time has already passed this is negative, and the wait is skipped.
            float timeRemaining = (float)(NextHarvestTime - DateTimeService.Current.UtcNow).TotalSeconds;
            if (timeRemaining > 0)
            {
                yield return new WaitForSeconds(timeRemaining);
            }

            ShowBubble(ShouldShowBubble());

            // Clearing the handle marks that no display coroutine is running.
            displayCoroutine = null;
        }

        public void OnClickAndPointerOver()
        {
            Turbine.ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
            StartCoroutine(Harvest());
        }

        private IEnumerator Harvest()
        {
            // Setting the flag first makes ShouldShowBubble return false while the request is out.
            pendingHarvest = true;

            try
            {
                HarvestUtils.Harvest(BuildingEntry, CompletePendingHarvest);
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }

            // Waits one frame before checking the bubble again.
            yield return null;
            ShowBubble(ShouldShowBubble());
        }

        public void ShowBubble(bool show)
        {
            // SetActive is called only when the state actually changes.
            if (bubbleObject.activeInHierarchy != show)
            {
                bubbleObject.SetActive(show);
            }
        }

        private void CompletePendingHarvest()
        {
            pendingHarvest = false;
        }

        private void SetVisibility(bool visible)
        {
            if (visible)
            {
                canvas.alpha = 1;
            }
            else
            {
                canvas.alpha = 0f;
            }
        }
    }
}
