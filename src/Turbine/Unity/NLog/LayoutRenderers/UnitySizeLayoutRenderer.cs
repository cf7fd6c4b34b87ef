/*
 * Wraps the inner log text in a size rich-text tag using Size, but only in the editor; elsewhere
 * the text is returned unchanged.
 */
using NLog.LayoutRenderers;
using NLog.LayoutRenderers.Wrappers;
using NLog.Config;

namespace Turbine.Unity.NLog.LayoutRenderers {
    [LayoutRenderer("unity-size")]
    [AmbientProperty("UnitySize")]
    [ThreadAgnostic]
    public class UnitySizeLayoutRenderer : WrapperLayoutRendererBase {
        public float Size { get; set; } = 12f;

        public UnitySizeLayoutRenderer() {

        }

        protected override string Transform(string text) {
            if (!(UnityEnvironment.Current?.IsEditor ?? false)) {
                return text;
            }

            // Size is formatted with the current culture; the default 12 gives
            // <size=12>text</size>.
            return string.Format("<size={0}>{1}</size>", Size, text);
        }
    }
}
