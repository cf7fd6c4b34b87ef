/*
 * Shows stamina as a bar fill and a countdown to the next regeneration. Each frame, Update works
 * out the time left from StaminaModel.NextRegenTime and the shared clock. Once that time has
 * passed, it asks the model for fresh stamina. It hides the countdown while no regeneration time
 * is known. Percent is set from outside and drives the Meter and MeterExtra anchors and the
 * optional slider.
 */
#region

using System;

using GameClient;

using GameShared;

using Turbine.Threading.Deferrable;
using Turbine.Unity;

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace GameClient
{
    /// <summary>
    /// This class is for the stamina bar. Contains handling of displaying the amount of
    /// stamina available & the timer to the next increment of stamina
    /// </summary>
    internal class StaminaBar : NotificationMonoBehaviour
    {
        private StaminaModel stamMod;

        [SerializeField]
        public GameObject Meter;

        [SerializeField]
        public GameObject MeterExtra;

        public Slider slider;

        /// <summary>
        /// Holds the last stamina refresh request; while that request is pending the countdown
        /// stays frozen, so a second request is not started.
        /// </summary>
        private IPromise updateStaminaPromise;
        private float percent;

        public float Percent
        {
            get
            {
                return percent;
            }
            set
            {
                if (Meter != null && MeterExtra != null)
                {
                    RectTransform extra = (RectTransform)MeterExtra.transform;
                    // A value above 1 is replaced by its reciprocal and marks where the extra
                    // segment starts. For example, 1.5 gives 0.667 for both MeterExtra's left
                    // anchor and Meter's right anchor, and 0.667 is the value that gets stored.
                    if (value > 1f)
                    {
                        value = 1f / value;
                        ((RectTransform)MeterExtra.transform).anchorMin = new Vector2(value, extra.anchorMin.y);
                    }
                    else
                    {
                        ((RectTransform)MeterExtra.transform).anchorMin = new Vector2(extra.anchorMax.x, extra.anchorMin.y);
                    }

                    RectTransform rect = (RectTransform)Meter.transform;
                    ((RectTransform)Meter.transform).anchorMax = new Vector2(value, rect.anchorMax.y);
                }

                SetProperty(ref percent, value);

                if (slider != null)
                {
                    // The slider gets the stored value clamped to the range 0 to 1.
                    slider.value = Mathf.Clamp01(percent);
                }
            }
        }

        private void Awake()
        {
            stamMod = StaminaModel.Current;
        }

        private TimeSpan secondsBeforeRefresh;
        public TimeSpan SecondsBeforeRefresh
        {
            get
            {
                return secondsBeforeRefresh;
            }
            set
            {
                SetProperty(ref secondsBeforeRefresh, value);
            }
        }

        private bool shouldShowTimeRemaining;
        public bool ShouldShowTimeRemaining
        {
            get
            {
                return shouldShowTimeRemaining;
            }
            set
            {
                SetProperty(ref shouldShowTimeRemaining, value);
            }
        }

        void Update()
        {
            UpdateTimeRemaining();
            // TimeSpan.MinValue is the sentinel meaning no regeneration time is known.
            ShouldShowTimeRemaining = SecondsBeforeRefresh != TimeSpan.MinValue;
        }

        private void UpdateTimeRemaining()
        {
            if (updateStaminaPromise != null && updateStaminaPromise.IsPending)
            {
                return;
            }

            DateTime nextRegenTime = stamMod.NextRegenTime;
            if (nextRegenTime == DateTime.MinValue)
            {
                SecondsBeforeRefresh = TimeSpan.MinValue;
                return;
            }

            var timeSpan = nextRegenTime.Subtract(GameShared.DateTimeService.Current.UtcNow);
            // Once the regeneration time is reached, the model is asked for fresh stamina; the
            // zero or negative span is still stored for this frame.
            if (timeSpan.TotalSeconds <= 0)
            {
                updateStaminaPromise = stamMod.GetStaminaDeferred();
            }

            SecondsBeforeRefresh = timeSpan;
        }
    }
}
