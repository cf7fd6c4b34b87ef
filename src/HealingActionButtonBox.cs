/*
 * A button box that counts a building's action as in progress while it is healing.
 */
using GameClient;

public class HealingActionButtonBox : ActionButtonBox
{
    protected override bool ActionInProgress(BuildingModelEntry value)
    {
        return value.IsHealing;
    }
}
