/*
 * Player search response mapping each player Guid to a PlayerName, whose Name raises change
 * notifications through SetProperty when deserialization assigns it.
 */
using ServiceClients.Shared;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine.ComponentModel;

namespace ServiceClients.PlayerInfo.Response
{
	public class PlayerSearchResults : Dictionary<System.Guid, PlayerName>
	{
	}
	public class PlayerName : NotificationObject
	{
		private string name;
		[JsonProperty("name")]
		public string Name
		{
			get { return name; }
			private set { this.SetProperty(ref name, value); }
		}
	}
}
