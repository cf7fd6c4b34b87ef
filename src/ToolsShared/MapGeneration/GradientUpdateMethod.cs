/*
 * Selects how gradient updates are scaled, each with a fixed integer value.
 */
namespace ToolsShared.MapGeneration
{
    public enum GradientUpdateMethod
    {
        ConstantMultiplier = 0,
        Slowing = 1,
        Adam = 2,
    }
}
