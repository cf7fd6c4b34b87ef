/*
 * Platform enum whose members take implicit values from zero in declared order.
 */
namespace Turbine.Mgp
{
    public enum Platform
    {
        Apple,
        Google,
        Amazon,

        CS,
        Testing
    }
}
