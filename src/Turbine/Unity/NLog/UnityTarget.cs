/*
 * Sends NLog events to the Unity console and picks the console call from the event's level. Two
 * static hooks, shared by every instance, run first: ShouldLog can drop an event, and
 * LayoutProvider can swap the layout for that event. The chosen layout then renders the message,
 * and an empty result is dropped.
 */
using System;
using NLog.Layouts;
using NLog.Targets;

namespace Turbine.Unity.NLog {
    [Target("Unity")]
    public class UnityTarget : TargetWithLayout {
        public static Func<global::NLog.LogEventInfo, global::NLog.Layouts.Layout> LayoutProvider { get; set; }
        public static Func<global::NLog.LogEventInfo, bool> ShouldLog { get; set; }

        protected override void Write(global::NLog.LogEventInfo logEvent) {
            if (ShouldLog != null && !ShouldLog.Invoke(logEvent)) {
                return;
            }

            Layout layout = Layout;

            if (LayoutProvider != null) {
                // A null from the provider falls back to the configured Layout.
                layout = (LayoutProvider.Invoke(logEvent) ?? layout);
            }

            string message = layout?.Render(logEvent);

            // This also covers a missing layout, since the null-conditional render then yields
            // null.
            if (string.IsNullOrEmpty(message)) {
                return;
            }

            if (logEvent.Level == global::NLog.LogLevel.Error || logEvent.Level == global::NLog.LogLevel.Fatal) {
                UnityEngine.Debug.LogError(message);
            } else if (logEvent.Level == global::NLog.LogLevel.Warn) {
                UnityEngine.Debug.LogWarning(message);
            } else if (logEvent.Level == global::NLog.LogLevel.Debug || logEvent.Level == global::NLog.LogLevel.Info || logEvent.Level == global::NLog.LogLevel.Trace) {
                UnityEngine.Debug.Log(message);
            }
        }
    }
}
