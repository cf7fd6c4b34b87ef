/*
 * A generator-linked button whose click handler does nothing when pressed.
 */
namespace GameClient.MapGeneration
{
    public class GenerateEpicentersReportButton : CombatMapGeneratorRegisteredButton
    {
        public override void OnClicked()
        {
            
        }
    }
}
