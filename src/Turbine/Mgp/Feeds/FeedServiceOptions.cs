/*
 * Options for the feed service; adds nothing to MgpServiceOptions.
 */
namespace Turbine.Mgp.Feeds
{
    public class FeedServiceOptions : MgpServiceOptions
    {
    }
}
