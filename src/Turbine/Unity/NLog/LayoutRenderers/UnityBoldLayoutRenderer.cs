/*
 * Wraps the inner log text in bold rich-text tags, but only in the editor; elsewhere the text
 * passes through unchanged.
 */
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;
using NLog.Config;

namespace Turbine.Unity.NLog.LayoutRenderers {
    [LayoutRenderer("unity-bold")]
    [AmbientProperty("UnityBold")]
    [ThreadAgnostic]
    public class UnityBoldLayoutRenderer : WrapperLayoutRendererBase {
        public UnityBoldLayoutRenderer() {

        }

        protected override string Transform(string text) {
            // A missing environment counts as not-editor, so the text stays plain.
            if (!(UnityEnvironment.Current?.IsEditor ?? false)) {
                return text;
            }

            return string.Format("<b>{0}</b>", text);
        }
    }
}
