using GameClient;

/// <summary>
/// Component used for the "start training" button.
/// </summary>
public class TrainingActionButtonBox : ActionButtonBox
{
    /// <summary>
    /// Check if this action should be disabled due to another being in progress.
    /// This action should only be disabled in Training progress.
    /// </summary>
    /// <param name="value">The city entry to check.</param>
    protected override bool ActionInProgress(BuildingModelEntry value)
    {
        // Only an ongoing training disables this button; other building activity does not.
        return value.IsTraining;
    }
}
