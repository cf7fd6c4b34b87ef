/*
 * Critical resyncable whose resync step asks the feed service to ensure its connection and returns
 * that promise for the resync run to await.
 */
using FeedServiceClient;
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine;

namespace GameClient
{
	public class FeedServiceResyncer : IResyncable
	{
		public FeedServiceResyncer() {}

		public ResyncImportanceType ResyncImportance
		{
			get { return ResyncImportanceType.Critical; }
		}

		public IPromise Resync(ResyncReason reason)
		{
			FeedService feed = ServiceProvider.Current.GetService<FeedService>();
			return feed.EnsureConnectedDeferred();
		}
	}
}
