/*
 * Treats a building's action as in progress while it is crafting.
 */
using GameClient;

public class ForgingActionButtonBox : ActionButtonBox
{
    protected override bool ActionInProgress(BuildingModelEntry value)
    {
        return value.IsCrafting;
    }
}
