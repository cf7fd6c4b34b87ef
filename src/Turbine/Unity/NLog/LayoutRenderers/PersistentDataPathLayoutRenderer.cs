/*
 * Registers the persistent-data-path layout token, which writes the current Unity environment's
 * persistent data path, or nothing when no environment is set.
 */
using System.Text;
using NLog.LayoutRenderers;

namespace Turbine.Unity.NLog.LayoutRenderers {
    [LayoutRenderer("persistent-data-path")]
    public class PersistentDataPathLayoutRenderer : LayoutRenderer {
        protected override void Append(StringBuilder builder, global::NLog.LogEventInfo logEvent) {
            builder.Append(UnityEnvironment.Current?.PersistentDataPath);
        }
    }
}
