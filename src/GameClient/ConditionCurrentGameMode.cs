using System;
using GameShared.ClientLogic;

namespace GameClient
{
    /// <summary>
    /// Check to see if the condition supplied string matches the current
    /// GameMode
    /// </summary>
    internal class ConditionCurrentGameMode : IClientConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // parameters[0] must be an exact eGameMode name, or Enum.Parse throws.
            return GameModeManager.Current.CurrentMode == (eGameMode)Enum.Parse(typeof(eGameMode), parameters[0]);
        }
    }
}
