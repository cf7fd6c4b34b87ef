using GameShared;
using GameShared.ClientLogic;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// Check to see if the stage within the provided module is complete
    /// by asking the TutorialService.
    /// </summary>
    internal class ConditionStageComplete : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // Parameter order is reversed: parameters[0] is the stage number as an integer, and
            // parameters[1] is the module.
            return ServiceProviderExtensions.GetRequiredService<TutorialService>(ServiceProvider.Current).CheckStageComplete(parameters[1], int.Parse(parameters[0]));
        }
    }
}
