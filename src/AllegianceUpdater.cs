/*
 * Keeps the allegiance and offer data refreshed for the current player while this component is
 * enabled. Enabling requests both at once. After that, each frame checks whether PlayerId matched
 * the allegiance model's own player ID and, if so, requests again once more than ten seconds have
 * passed since the last request.
 */
using GameClient.Allegiance;
using Turbine;
using Turbine.Unity;
using System;

//*************************************************************************
public class AllegianceUpdater : NotificationMonoBehaviour
{
	//*********************************************************************

	Guid playerId;
	public Guid PlayerId
	{
		get { return playerId; }
		set
		{
			SetProperty(ref playerId, value);
			// This is recomputed only when PlayerId is set, so IsCurrentPlayer is not refreshed if
			// MyAllegiance changes later.
			IsCurrentPlayer = playerId == AllegianceModel.Current.MyAllegiance.PlayerID;
		}
	}

	//*********************************************************************
	bool isCurrentPlayer;
	public bool IsCurrentPlayer
	{
		get { return isCurrentPlayer; }
		set { SetProperty(ref isCurrentPlayer, value); }
	}

	//*********************************************************************
	DateTime lastUpdate = DateTime.MinValue;
	private void OnEnable()
	{
		lastUpdate = DateTime.Now;
		UpdateAllegiance();
	}

	//*********************************************************************
	private void Update()
	{
		if(IsCurrentPlayer)
		{
			if((DateTime.Now - lastUpdate).TotalSeconds > 10)
			{
				//If it has been 10 seconds since the last update
				//	Update the allegiance
				UpdateAllegiance();
			}
		}
	}

	//*********************************************************************
	private void UpdateAllegiance()
	{
		ServiceProvider.Current.GetService<AllegianceModel>().GetMyAllegianceDeferred();
		ServiceProvider.Current.GetService<OfferModel>().GetMyOffersDeferred();
		lastUpdate = DateTime.Now;
	}
}
