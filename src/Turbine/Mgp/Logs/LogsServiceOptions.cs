using Turbine.Net;

namespace Turbine.Mgp.Logs
{
  /// <summary>
  /// The <see cref="IMgpService"/> options for configuration.
  /// </summary>
  public class LogsServiceOptions : MgpServiceOptions
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LogsServiceOptions" /> class.
    /// </summary>
    public LogsServiceOptions()
    {
    }
  }
}
