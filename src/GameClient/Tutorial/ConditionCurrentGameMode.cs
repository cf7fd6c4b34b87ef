/*
 * Tutorial condition that is true when the current game mode equals the mode named in
 * parameters[0].
 */
using System;
using GameShared;

namespace GameClient.Tutorial
{
    class ConditionCurrentGameMode : ITutorialConditionLogic
    {
        public bool MeetsCondition(string[] parameters)
        {
            // Enum.Parse matches names case-sensitively and throws for a name not in eGameMode.
            return (GameModeManager.Current.CurrentMode == (eGameMode)Enum.Parse(typeof(eGameMode), parameters[0]));
        }
    }
}
