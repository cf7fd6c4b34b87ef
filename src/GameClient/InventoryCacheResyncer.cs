/*
 * Critical resyncable whose resync step refreshes the whole required inventory cache and returns
 * that refresh promise for the resync run to await.
 */
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine;

namespace GameClient
{
	public class InventoryCacheResyncer : IResyncable
	{
		public InventoryCacheResyncer() {}

		public ResyncImportanceType ResyncImportance
		{
			get { return ResyncImportanceType.Critical; }
		}

		public IPromise Resync(ResyncReason reason)
		{
			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			return inventoryCache.RefreshAllDeferred();
		}
	}
}
