using Turbine.Json;

/// <summary>
/// Interface for logic that runs on startup.
/// </summary>
public interface IInitializeService
{
    /// <summary>
    /// Called once during startup.
    /// </summary>
    void Initialize();
}
