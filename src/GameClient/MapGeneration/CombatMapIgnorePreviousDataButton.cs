namespace GameClient.MapGeneration
{
    /// <summary>
    /// Encapsulates the logic necessary to ignore the previous map's layers when constructing a new map.
    /// </summary>
    public class CombatMapIgnorePreviousDataButton : CombatMapGeneratorRegisteredButton
    {
        /// <summary>
        /// Disabled while layers load or a map is being generated, so a second load cannot be
        /// started mid-run.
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
            MapGenerator.IgnorePreviousLayers();
        }
    }
}
