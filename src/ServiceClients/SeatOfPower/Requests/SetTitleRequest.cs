/*
 * Builds a title-setting request. Path ends in the title's numeric id, GetBody carries the player
 * id and seat-of-power id, and the query holds only the optional game. Unlike the removal request,
 * player and seat travel in the JSON body rather than the query. TitleID and SeatOfPowerID are set
 * apart from the constructor and are read when Path and GetBody are used.
 */
using System;
using GameShared;
using Newtonsoft.Json;
using Turbine.ComponentModel;
using Turbine.WebUtils;

namespace ServiceClients.SeatOfPower.Requests
{
	public class SetTitleRequest
	{
		public SetTitleRequest(Guid player, string game = null)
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

		/// <summary>
		/// Builds a new body on each call from the current property values.
		/// </summary>
		public RequestBody GetBody()
		{
			return new RequestBody(PlayerID, SeatOfPowerID.ID);
		}

		public QueryParameterCollection GetParams()
		{
			QueryParameterCollection keyValuePairs = new QueryParameterCollection();
			if (this.Game != null)
				keyValuePairs.Add("game", this.Game);

			return keyValuePairs;
		}

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class RequestBody : SealableObject
		{
			public RequestBody(Guid playerId, long sopDef)
			{
				this.PlayerID = playerId;
				this.SOPDef = sopDef; 
			}

			[JsonProperty("player_id")]
			public Guid PlayerID { get; set; }

			[JsonProperty("sop_def")]
			public long SOPDef { get; set; }
		}
	}	

}
