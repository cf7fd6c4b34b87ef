/*
 * Selects the lower or upper end of a range; Lower is 0.
 */
namespace GameShared.Map
{
    public enum Bound
    {
        Lower,
        Upper
    }
}
