/// <summary>
/// Priorities of resync importance for IResyncable.
/// This allows a service to determine if data should be fetched before continuing.
/// </summary>
public enum ResyncImportanceType
{
	/// <summary>
	/// Critical means data must be fetched before continuing.
	/// </summary>
	NonCritical,
	Critical
}
