/// <summary>
/// A model that supports tracking Power changes
/// </summary>
public interface IPowerNotificationModel
{
	/// <summary>
	/// Holds the amount of the most recent power change.
	/// </summary>
	long PowerChanged { get; set; }
}
