/*
 * Selects Long, Int or Short as the kind of reference ID.
 */
namespace GameShared.Map
{
    public enum RStarRefIDType
    {
        Long,
        Int,
        Short
    }
}
