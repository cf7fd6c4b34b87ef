/*
 * Enables the save button only after a map has been generated. It is disabled at start and
 * whenever generation begins, and enabled when generation completes. Clicking it writes the
 * generated map's static data.
 */
namespace GameClient.MapGeneration
{
    public class CombatMapSaveButton : CombatMapGeneratorRegisteredButton
    {
        protected override void Start()
        {
            base.Start();
            // Disabled at first because no map exists to save yet.
            SetNewMapGenerated(false);
        }

        public override void OnClicked()
        {
            MapGenerator.SaveMap();
        }

        protected override void OnMapGenerationStarted()
        {
            SetNewMapGenerated(false);
        }

        protected override void OnMapGenerated()
        {
            SetNewMapGenerated(true);
        }

        private void SetNewMapGenerated(bool generated)
        {
            UiButton.interactable = generated;
        }
    }
}
