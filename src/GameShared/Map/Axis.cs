/*
 * Names the two map axes; X is 0 and Y is 1.
 */
namespace GameShared.Map
{
    public enum Axis
    {
        X,
        Y
    }
}
