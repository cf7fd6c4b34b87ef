/*
 * Drives a UI slider each frame from the march bound to its Bindings component, filling it by the
 * share of the current state's time that has already passed.
 */
using GameShared.Map;
using System;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    public class MarchProgressBar : NotificationMonoBehaviour
    {
        MarchResponseObject march;
      
        float fillAmt;

        [SerializeField]
        private Slider slider;

        [SerializeField]
        Bindings bindings;

        /// <summary>
        /// The component disables itself before throwing, so a missing binding or march raises the
        /// error once rather than on every frame.
        /// </summary>
        void Update()
        {
            if (bindings == null)
            {
                enabled = false;
                throw new Exception("bindings must be set!");
            }

            march = (MarchResponseObject)bindings.DataContext;

            if (march == null)
            {
                enabled = false;
                throw new Exception("Failed to find march object!");
            }

            // Example: a TimeInState of 100 s with 25 s left gives 1 - 25/100 = 0.75.
            fillAmt =
                (float)(1.0 - (march.TimeUntilStateChange.TotalSeconds / march.TimeInState.TotalSeconds));

            UpdateFill();
        }

        void UpdateFill()
        {
            slider.value = fillAmt;
        }
    }
}
