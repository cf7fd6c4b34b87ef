/*
 * Searches for lieges on the player's map and exposes the results as a bindable list. Each search
 * first clears the list, then fills it on the Unity task scheduler with every returned liege
 * except the player's own entry.
 */
using System;
using System.Collections.Generic;
using AllegianceServiceClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Threading;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

[Service]
public class LiegeFinderService : NotificationObject
{
	private IUnityTaskScheduler unityTaskScheduler;
	private NotifyList<LiegeFinderEntry> liegeEntries = new NotifyList<LiegeFinderEntry>();

	public LiegeFinderService(IUnityTaskScheduler unityTaskScheduler)
	{
		this.unityTaskScheduler = unityTaskScheduler;
	}

	public NotifyList<LiegeFinderEntry> LiegeEntries
	{
		get { return liegeEntries; }
		// SetProperty raises a change notification when the whole list is replaced; items added
		// later notify through the NotifyList itself.
		set { SetProperty( ref liegeEntries, value, "LiegeEntries" ); }
	}

	public IPromise SearchForLiegeDeferred()
	{	
		// The list is cleared when the search starts, so bound views show it empty until the
		// response arrives.
		LiegeEntries.Clear();
		return ServiceProvider.Current.GetRequiredService<AllegianceService>().SearchForLiegeDeferred(GameClient.PlayerModel.Current.MapId)
			.Then(unityTaskScheduler, (liegeSearch) =>
		      	{
					Guid userPlayerId = GameClient.PlayerModel.Current.MyPlayer.PlayerId;
					foreach( KeyValuePair<Guid, LiegeSearchResponse> liegePair in liegeSearch.lieges ) 
					{	
						// The player's own ID is skipped so they never appear as a candidate liege
						// to themselves.
						if( liegePair.Key != userPlayerId ) { 
							LiegeEntries.Add( new LiegeFinderEntry( liegePair.Key, liegePair.Value, liegeSearch.metadata) );
						}
					}
		      	});
	}
}
