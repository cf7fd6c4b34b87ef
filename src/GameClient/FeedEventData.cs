/*
 * Declares three payload-free feed event types, each bound to a feed event name by its attribute.
 * Opt-in serialization with no marked members means only the arrival of the event matters.
 * MapSearchCache listens for NodeChanged to mark its cache dirty.
 */
namespace GameClient
{
  [FeedServiceClient.FeedEventData("map_changenode")]
  [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
  class NodeChanged : FeedServiceClient.FeedEventData
  {
    public NodeChanged() : base() { }
  }
  [FeedServiceClient.FeedEventData("map_changehome")]
  [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
  class HomeChanged : FeedServiceClient.FeedEventData
  {
    public HomeChanged() : base() { }
  }
  [FeedServiceClient.FeedEventData("march_change")]
  [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptIn)]
  class MarchChanged : FeedServiceClient.FeedEventData
  {
    public MarchChanged() : base() { }
  }
}
