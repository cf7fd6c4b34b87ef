/*
 * Fallback event that keeps a reference to the raw data object after base initialization, so
 * fields of an unrecognized type stay reachable.
 */
namespace Turbine.Mgp.Feeds
{
    using Newtonsoft.Json.Linq;

    public class UnknownEvent : FeedEventBase
    {
        public JObject eventData;

        protected internal override void Init(FeedResult.RawFeedEvent raw)
        {
            base.Init(raw);

            // store the data as a JObject
            eventData = raw.data;
        }
    }
}
