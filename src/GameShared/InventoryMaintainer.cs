using System;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared
{
	/// <summary>
	/// Decides when one or more bags need refreshing and makes sure at most one refresh request is
	/// in flight.
	/// </summary>
	public class InventoryMaintainer
	{
		/// <summary>
		/// The amount of time between cache refreshes, auto or manual.
		/// </summary>
		private TimeSpan _ttl;

		/// <summary>
		/// The next time the inventory in this bag "expires", and must be refreshed.
		/// </summary>
		private DateTime _nextRefresh;

		/// <summary>
		/// Function to get fresh bag contents.
		/// </summary>
		private Func<IPromise<InventoryResponse>> _refresher;

		private ITaskScheduler _scheduler;

		/// <summary>
		/// Promise for the current refresh, or null.
		/// </summary>
		private IPromise _currentRefresh;

		/// <summary>
		/// Gets the time to live.
		/// </summary>
		/// <value>The time to live.</value>
		public TimeSpan TTL
		{
			get
			{
				return _ttl;
			}
		}

		/// <summary>
		/// Gets the next refresh.
		/// </summary>
		/// <value>The next refresh.</value>
		public DateTime NextRefresh
		{
			get
			{
				return _nextRefresh;
			}
		}

		/// <summary>
		/// Counter denoting number of sources requesting auto refresh.
		/// </summary>
		private int _autoRefreshRequests = 0;

		/// <summary>
		/// Gets a value indicating whether this instance is auto refreshed.
		/// </summary>
		/// <value><c>true</c> if this instance is auto refreshed; otherwise, <c>false</c>.</value>
		public bool AutoRefresh
		{
			get
			{
				return _autoRefreshRequests > 0;
			}
		}

		/// <summary>
		/// Returns true if the TTL has elapsed
		/// </summary>
		public bool IsExpired
		{
			get
			{
				return DateTime.UtcNow >= _nextRefresh;
			}
		}

		private ILogger log = LogManager.GetLogger<InventoryMaintainer>();

		/// <summary>
		/// Create a new InventoryMaintainer
		/// </summary>
		/// <param name="timeToLive"></param>
		/// <param name="refresherFunc"></param>
		/// <param name="scheduler"></param>
		public InventoryMaintainer( TimeSpan timeToLive, Func<IPromise<InventoryResponse>> refresherFunc, ITaskScheduler scheduler )
		{
			Turbine.Guard.Argument.IsNotNull( refresherFunc, nameof( refresherFunc ) );
			_ttl = timeToLive;
			_refresher = refresherFunc;
			// A new maintainer counts as fresh for one TTL from creation.
			_nextRefresh = DateTime.UtcNow + _ttl;
			_scheduler = scheduler;
		}

		/// <summary>
		/// Auto refresh must be explicitly requested by recipients of this inventory.
		/// </summary>
		/// <param name="enableRefresh">If set to <c>true</c>, enables automatic refreshing of the data bag.</param>
		public void SetAutoRefresh( bool enableRefresh )
		{
			if ( enableRefresh )
				_autoRefreshRequests++;
			else
				_autoRefreshRequests--;
		}

		/// <summary>
		/// Dirty this cache
		/// </summary>
		public void Expire()
		{
			_nextRefresh = DateTime.UtcNow;
		}

		/// <summary>
		/// Updates the specified cache, if it's dirty or our TTL elapsed
		/// </summary>
		/// <param name="cache">Cache to update.</param>
		public void Update( InventoryCache cache )
		{
			// A refresh already in progress is not restarted by the periodic tick.
			if ( !IsExpired || _currentRefresh != null )
			{
				return;
			}
			CheckAndRefreshDeferred( cache );
		}

		public IPromise CheckAndRefreshDeferred( InventoryCache cache )
		{
			if ( !IsExpired )
			{
				return Promise.FromSuccess();
			}

			// Concurrent callers share the same in-flight promise instead of starting more
			// requests.
			if ( _currentRefresh == null )
			{
				// The response is applied on the maintainer's scheduler and always as a full
				// update, so unseen items are dropped.
				_currentRefresh = _refresher().Then( _scheduler, delegate ( InventoryResponse invResponse ) {
					cache.UpdateInventory( invResponse, InventoryUpdateType.Full );
				} ).Always( delegate ( Exception ex ) {
					if ( ex != null )
					{
						log.Error( "Error updating inventory: {0}", ex );
					}
					// The TTL restarts even on failure, so a failing refresher is retried only
					// after another TTL and not on every tick.
					_currentRefresh = null;
					_nextRefresh = DateTime.UtcNow + _ttl;
				} );
			}
			return _currentRefresh;
		}
	}
}
