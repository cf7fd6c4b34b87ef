namespace Turbine.Mgp.Logs
{
  /// <summary>
  /// Provides an interface for opting in to log uploads.
  /// </summary>
  public interface ILogsService
  {
    /// <summary>
    /// Upload the specified log files.
    /// </summary>
    /// <param name="logPaths">The log file paths to upload.</param>
    void UploadLogs(string[] logPaths);
  }
}
