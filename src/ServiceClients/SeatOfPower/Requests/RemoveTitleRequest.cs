/*
 * Builds the path and query for removing a title. The path ends in the title's numeric id, and the
 * query carries the optional game, the player id and the seat of power id as sop_def. The
 * constructor sets only the player and game, so TitleID and SeatOfPowerID need to be set for the
 * request to name the intended title and seat.
 */
using System;
using GameShared;
using Turbine.WebUtils;

namespace ServiceClients.SeatOfPower.Requests
{
	public class RemoveTitleRequest
	{
		public RemoveTitleRequest(Guid player, string game = null)
		{
			this.PlayerID = player;
			this.Game = game;
		}

		public Guid PlayerID { get; set; }

		public DataID TitleID { get; set; }

		public DataID SeatOfPowerID { get; set; }

		public string Game { get; set; }

		public string Path
		{
			get { return "v1/location/title/" + this.TitleID.ID; }
		}

		public QueryParameterCollection GetParams()
		{
			QueryParameterCollection keyValuePairs = new QueryParameterCollection();
			// A null game is left out of the query entirely rather than sent empty.
			if (this.Game != null)
				keyValuePairs.Add("game", this.Game);
			
			keyValuePairs.Add("player_id", this.PlayerID.ToString());
			keyValuePairs.Add("sop_def", this.SeatOfPowerID.ID.ToString());

			return keyValuePairs;
		}

	}
}
