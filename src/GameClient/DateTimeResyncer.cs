/*
 * Resyncable that fetches the account session token during a resync and, when the token carries a
 * server time offset, sets that offset as the date-time service's master offset.
 */
using Turbine.Mgp.Accounts;
using GameShared;
using Turbine.Threading.Deferrable;
using Turbine;

namespace GameClient
{
	public class DateTimeResyncer : IResyncable
	{
		public DateTimeResyncer() { }

		public ResyncImportanceType ResyncImportance
		{
			get { return ResyncImportanceType.Critical; }
		}

		public IPromise Resync(ResyncReason reason)
		{
			AccountService accountService = ServiceProvider.Current.GetService<IAccountService>() as AccountService;

			return accountService.GetSessionTokenDeferred().Then( (sessionToken) =>
				{
					if( sessionToken.ServerTimeOffset.HasValue )
					{
                        DateTimeService.Current.SetMasterTimeOffset( sessionToken.ServerTimeOffset.Value );
					}
				} );
		}
	}
}
