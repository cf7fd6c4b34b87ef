/*
 * Shows a spinner object while any of three linked workers reports activity. Each worker's start
 * notification activates it and each finish notification deactivates it. Start checks the links,
 * subscribes, then hides the spinner, and OnDestroy removes the subscriptions. No count of running
 * work is kept, so the most recent notification decides visibility: a finish from one worker hides
 * the spinner even while another has started and not yet finished.
 */
using UnityEngine;

namespace GameClient.MapGeneration
{
    public class CombatMapProgressSpinner : MonoBehaviour
    {
        [SerializeField] private CombatMapGenerator mapGenerator;
        [SerializeField] private DynamicPopulationInfoComponent dynamicMapGenerator;
        [SerializeField] private EpicenterReportGenerator reportGenerator;
        [SerializeField] private GameObject spinner;

        private void Start()
        {
            if (null == mapGenerator)
            {
                throw new System.NullReferenceException("Error: no map generator hooked up.");
            }
            if (null == dynamicMapGenerator)
            {
                throw new System.NullReferenceException("Error: no density map generator hooked up.");
            }
            if (null == spinner)
            {
                throw new System.NullReferenceException("Error: no spinner hooked up.");
            }

            mapGenerator.RegisterForLoadStartEvent(Enable);
            mapGenerator.RegisterForLoadCompleteEvent(Disable);
            mapGenerator.RegisterOnMapGenerationStart(Enable);
            mapGenerator.RegisterOnMapGenerated(Disable);

            dynamicMapGenerator.RegisterOnStarted(Enable);
            dynamicMapGenerator.RegisterOnFinished(Disable);

            reportGenerator.RegisterOnStarted(Enable);
            reportGenerator.RegisterOnFinished(Disable);

            // Hidden at startup until some start notification arrives.
            Disable();
        }

        private void OnDestroy()
        {
            // Each worker is checked on its own, since any of them may be unlinked when this
            // object is destroyed.
            if (null != mapGenerator)
            {
                mapGenerator.DeregisterForLoadStartEvent(Enable);
                mapGenerator.DeregisterForLoadCompleteEvent(Disable);
                mapGenerator.UnregisterOnMapGenerationStart(Enable);
                mapGenerator.UnregisterOnMapGenerated(Disable);
            }

            if (null != dynamicMapGenerator)
            {
                dynamicMapGenerator.UnregisterOnStarted(Enable);
                dynamicMapGenerator.UnregisterOnFinished(Disable);
            }

            if(null != reportGenerator)
            {
                reportGenerator.UnregisterOnFinished(Disable);
                reportGenerator.UnregisterOnStarted(Enable);
            }
        }

        private void Enable()
        {
            spinner.SetActive(true);
        }

        private void Disable()
        {
            spinner.SetActive(false);
        }
    }
}
