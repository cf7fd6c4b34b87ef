/*
 * Registers an NLog target named "Crashlytics". Its Write override is empty, so any log event
 * routed to this target is dropped.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace GameClient
{
    [Target("Crashlytics")]
    public sealed class CrashlyticsTarget : TargetWithLayout
    {
        public CrashlyticsTarget()
        {
        }

        protected override void Write(LogEventInfo logEvent)
        {
        }
    }
}
