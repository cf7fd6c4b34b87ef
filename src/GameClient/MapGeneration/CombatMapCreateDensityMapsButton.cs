/*
 * Drives a UI button that starts density map generation on a DynamicPopulationInfoComponent. The
 * button starts disabled and becomes clickable when a map load completes. It is disabled again
 * while a map load, a generation run or an epicenter report is in progress, and re-enabled when
 * each of those finishes. Start subscribes its handlers to both generators and OnDestroy
 * unsubscribes them, so the generators stop calling into a destroyed button.
 */
using GameClient.MapGeneration;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.MapGeneration
{
    public class CombatMapCreateDensityMapsButton : CombatMapGeneratorRegisteredButton
    {
        #region Serialized Fields
        [SerializeField]
        private DynamicPopulationInfoComponent dynamicMapGenerator;
        [SerializeField]
        private EpicenterReportGenerator epicenterReportGenerator;
        #endregion

        #region Unity Methods
        protected override void Start()
        {
            base.Start();

            // Start stops with an exception if the generator reference is missing, before any
            // subscription is made.
            if (null == dynamicMapGenerator)
            {
                throw new Exception("Error: DynamicMapGenerator field not hooked up!");
            }

            // Kept off until OnLoadComplete turns it on.
            UiButton.interactable = false;
            dynamicMapGenerator.RegisterOnStarted(OnGenerationStarted);
            dynamicMapGenerator.RegisterOnFinished(OnGenerationFinished);

            epicenterReportGenerator.RegisterOnStarted(OnReportStarted);
            epicenterReportGenerator.RegisterOnFinished(OnReportFinished);

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // These null checks let destruction go ahead even when a field was never assigned in
            // the inspector.
            if (null != dynamicMapGenerator)
            {
                dynamicMapGenerator.UnregisterOnStarted(OnGenerationStarted);
                dynamicMapGenerator.UnregisterOnFinished(OnGenerationFinished);
            }

            if (null != epicenterReportGenerator)
            {
                epicenterReportGenerator.UnregisterOnStarted(OnReportStarted);
                epicenterReportGenerator.UnregisterOnFinished(OnReportFinished);
            }
        }
        #endregion

        #region Map Load Handling
        protected override void OnLoadStart()
        {
            UiButton.interactable = false;
        }

        protected override void OnLoadComplete()
        {
            UiButton.interactable = true;
        }
        #endregion

        #region Generation Handling Methods
        private void OnGenerationStarted()
        {
            UiButton.interactable = false;
        }

        private void OnGenerationFinished()
        {
            UiButton.interactable = true;
        }
        #endregion

        #region Button Handling
        public override void OnClicked()
        {
            // A click only starts generation; the started and finished callbacks registered in
            // Start switch the button off and back on.
            dynamicMapGenerator.DoGeneration();
        }
        #endregion

        #region Event Handlers for Density Map Generation
        private void OnReportStarted()
        {
            UiButton.interactable = false;
        }

        private void OnReportFinished()
        {
            UiButton.interactable = true;
        }
        #endregion
    }
}
