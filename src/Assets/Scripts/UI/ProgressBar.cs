/*
 * Shows a timer bar that follows a building platform. ProgressBarMonitor hands the bar out,
 * Initialize binds it to a platform and subscribes to that building's property changes, and
 * setting TimeRemaining or TotalTime redraws the fill and the text. Reclaim undoes the binding and
 * returns the object to the monitor's pool, and IsDeployed lets the pool tell whether the bar is
 * in use.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Services.City;

using Turbine.Logging;
using Turbine.Unity;
using GameShared;
using GameClient;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI
{
    public class ProgressBar : NotificationMonoBehaviour
    {
        #region Public Data Members
        public ProgressBarMonitor.ProgressBarType progressType;
        #endregion

        #region Protected Data Members
        [SerializeField]
        protected Text timerString;
        [SerializeField]
        protected Image fill;
        #endregion

        #region Private Data Members
        /// <summary>
        /// Non-null exactly while the bar is deployed; IsDeployed and Reclaim both rely on it.
        /// </summary>
        private PlatformBase platformFollowing;
        private float timeRemaining;
        private float totalTime;
        private BuildingModelEntry modelEntry;
        #endregion

        #region Public Properties
        public float TimeRemaining
        {
            get
            {
                return timeRemaining;
            }
            set
            {
                this.SetProperty(ref timeRemaining, value);
                // Both setters redraw the fill, so setting them in either order ends with a
                // correct fill; only this setter refreshes the text.
                UpdateFill();
                UpdateText();
            }
        }

        public float TotalTime
        {
            get
            {
                return totalTime;
            }
            set
            {
                this.SetProperty(ref totalTime, value);
                UpdateFill();
            }
        }

        public BuildingModelEntry ModelEntry
        {
            get
            {
                return this.modelEntry;
            }
            set
            {
                this.SetProperty(ref modelEntry, value);
            }
        }

        public virtual void Initialize(PlatformBase platform)
        {
            platformFollowing = platform;
            ModelEntry = platform.BuildingEntry;
            platform.BuildingEntry.PropertyChanged += BuildingPropertyChanged;
        }

        /// <summary>
        /// Empty hook for subclasses to override; Initialize subscribes it to the building entry's
        /// PropertyChanged.
        /// </summary>
        public virtual void BuildingPropertyChanged(System.Object sender, PropertyChangedEventArgs args) { }

        public bool IsDeployed()
        {
            return null != platformFollowing;
        }

        /// <summary>
        /// Must follow Initialize because it reads platformFollowing; the times go to -1 through
        /// the fields, so no change notification is raised and the fill and text are not redrawn.
        /// </summary>
        public virtual void Reclaim()
        {
            platformFollowing.BuildingEntry.PropertyChanged -= BuildingPropertyChanged;
            platformFollowing = null;
            timeRemaining = -1f;
            totalTime = -1f;
            ProgressBarMonitor.Instance.ReclaimProgressBar(gameObject);
        }

        public void FinishNow()
        {
            Turbine.Logging.LogManager.GetLogger<ProgressBar>().Info("This is where we should finish now.");
        }
        #endregion

        #region Private Functions
        private void UpdateFill()
        {
            if (null == fill)
            {
                return;
            }

            // A zero total shows a full bar instead of dividing by zero.
            if (TotalTime == 0)
            {
                fill.fillAmount = 1.0f;
                return;
            }
            // Example: 30 of 120 seconds remaining gives 1 - 0.25 = 0.75 filled.
            fill.fillAmount = 1.0f - (TimeRemaining / TotalTime);
        }

        private void UpdateText()
        {
            if (timerString != null)
            {
                // Rounds to whole seconds and clamps at zero, so 12.6 shows as 13 and -3 shows as
                // 0.
                timerString.text = TimeUtils.GetTimeString(Mathf.Max(0, Mathf.RoundToInt(TimeRemaining)));
            }
        }
        #endregion
    }
}
