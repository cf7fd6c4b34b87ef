namespace GameClient.MapGeneration
{
    /// <summary>
    /// Encapsulates the logic necessary to load the previous map when generating the new map.
    /// </summary>
    public class CombatMapLoadPreviousDataButton : CombatMapGeneratorRegisteredButton
    {
        /// <summary>
        /// Same gating as the ignore button: disabled from a load or generation start until it
        /// completes.
        /// </summary>
        protected override void OnLoadStart()
        {
            UiButton.interactable = false;
        }

        protected override void OnLoadComplete()
        {
            UiButton.interactable = true;
        }

        protected override void OnMapGenerationStarted()
        {
            UiButton.interactable = false;
        }

        protected override void OnMapGenerated()
        {
            UiButton.interactable = true;
        }

        public override void OnClicked()
        {
            MapGenerator.InitPreviousLayers();
        }
    }
}
