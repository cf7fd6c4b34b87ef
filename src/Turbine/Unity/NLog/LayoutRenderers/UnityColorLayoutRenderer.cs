/*
 * Wraps the inner log text in a color rich-text tag taken from Color, but only in the editor;
 * elsewhere the text is returned unchanged.
 */
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;
using NLog.Config;

namespace Turbine.Unity.NLog.LayoutRenderers {
    [LayoutRenderer("unity-color")]
    [AmbientProperty("UnityColor")]
    [ThreadAgnostic]
    public class UnityColorLayoutRenderer : WrapperLayoutRendererBase {
        public string Color { get; set; } = "white";

        public UnityColorLayoutRenderer() {

        }

        protected override string Transform(string text) {
            if (!(UnityEnvironment.Current?.IsEditor ?? false)) {
                return text;
            }

            // Color is inserted as-is, so Color "red" with text "hi" gives <color=red>hi</color>.
            return string.Format("<color={0}>{1}</color>", Color, text);
        }
    }
}
