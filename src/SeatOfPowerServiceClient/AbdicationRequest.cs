/*
 * Describes an abdication call. Path puts the player GUID after v1/location/abdicate/. GetParams
 * adds only the optional game. The POST body travels separately in Abdication.
 */
using System;
using GameShared.Player;
using ServiceClients.Utils;
using Turbine.WebUtils;

namespace SeatOfPowerServiceClient
{
	public class AbdicationRequest : IQueryParametersObject
	{
		public AbdicationRequest(Guid player, string game = null)
		{
			PlayerID = player;
			Game = game;
		}

		public AbdicationObject Abdication { get; set; }

		public Guid PlayerID { get; set; }

		public string Game { get; set; }

		public string Path
		{
			get
			{
				return "v1/location/abdicate/" + PlayerID.ToString();
			}
		}

		public QueryParameterCollection GetParams()
		{
			QueryParameterCollection queryParams = new QueryParameterCollection();

			// Only null is skipped, so an empty Game string is still sent as game=.
			if(Game != null)
			{
				queryParams.Add("game", Game);
			}

			return queryParams;
		}
	}
}
