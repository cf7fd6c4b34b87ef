/*
 * Defines the minimum and maximum child counts for each tree node.
 */
namespace GameShared.Map
{
    public class RStarTreeConfig
    {
        public virtual int MinChildren { get { return 6; } }
        public virtual int MaxChildren { get { return 12; } }
    }
}
