/// <summary>
/// The ResyncReason enum tells IResyncable how it should respond when called upon to resync.
/// </summary>
public enum ResyncReason
{
	/// <summary>
	/// Each value says why a resync was triggered.
	/// </summary>
	Unpause,
	OutOfSync,
	InternetReachability
}
