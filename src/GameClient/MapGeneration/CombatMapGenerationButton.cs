/*
 * Drives a UI button that calls GenerateMap on the base class's MapGenerator. It is enabled once a
 * map load completes or a generation finishes, and disabled while a load or a generation is under
 * way.
 */
using GameShared.MapGeneration;

namespace GameClient.MapGeneration
{
    public class CombatMapGenerationButton : CombatMapGeneratorRegisteredButton
    {
        #region Unity Methods
        protected override void Start()
        {
            base.Start();
            // The button stays off until OnLoadComplete or OnMapGenerated turns it on.
            UiButton.interactable = false;
        }
        #endregion

        #region Button Handling
        public override void OnClicked()
        {
            MapGenerator.GenerateMap();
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
        protected override void OnMapGenerationStarted()
        {
            UiButton.interactable = false;
        }

        protected override void OnMapGenerated()
        {
            UiButton.interactable = true;
        }
        #endregion
    }
}
