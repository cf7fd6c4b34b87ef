/*
 * Colors each event's rendered inner text by its log level, using one configurable color name per
 * level. The tag is added in RenderInner, where the event's level is available, and Transform
 * leaves the result untouched.
 */
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;
using NLog.Config;

namespace Turbine.Unity.NLog.LayoutRenderers {
    [LayoutRenderer("unity-colored-by-level")]
    [AmbientProperty("UnityColoredByLevel")]
    [ThreadAgnostic]
    public class UnityColoredByLevelLayoutRenderer : WrapperLayoutRendererBase {
        /// <summary>
        /// Color names go into the tag verbatim; Error and Fatal share red by default.
        /// </summary>
        public string Trace { get; set; } = "gray";
        public string Debug { get; set; } = "purple";
        public string Information { get; set; } = "green";
        public string Warning { get; set; } = "yellow";
        public string Error { get; set; } = "red";
        public string Fatal { get; set; } = "red";

        public UnityColoredByLevelLayoutRenderer() {

        }

        protected override string RenderInner(global::NLog.LogEventInfo logEvent) {
            // Unlike the other wrappers, a missing environment gives null here, and null is not
            // equal to false, so coloring still applies.
            if(UnityEnvironment.Current?.IsEditor == false) {
                return base.RenderInner(logEvent);
            }

            // Fallback for any level not matched below.
            string color = Information;

            if (logEvent.Level == global::NLog.LogLevel.Fatal) {
                color = Fatal;
            } else if (logEvent.Level == global::NLog.LogLevel.Error) {
                color = Error;
            } else if (logEvent.Level == global::NLog.LogLevel.Warn) {
                color = Warning;
            } else if (logEvent.Level == global::NLog.LogLevel.Info) {
                color = Information;
            } else if(logEvent.Level == global::NLog.LogLevel.Debug) {
                color = Debug;
            } else if(logEvent.Level == global::NLog.LogLevel.Trace) {
                color = Trace;
            }

            // A Warn event whose inner text renders "disk low" gives <color=yellow>disk
            // low</color>.
            return string.Format("<color={0}>{1}</color>", color, base.RenderInner(logEvent));
        }

        /// <summary>
        /// Pass-through, because the color tag is already added in RenderInner.
        /// </summary>
        protected override string Transform(string text) {
            return text;
        }
    }
}
