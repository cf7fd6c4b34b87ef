/*
 * Enumerates match operators; Include is zero, so it is the default value.
 */
namespace Turbine.Unity.Styling
{
    public enum StyleMatchOperator
    {
        Include,
        Dash,
        Prefix,
        Suffix,
        Substring,
    }
}
