/*
 * Reward bundle of items and experience; the JsonProperty attributes let deserialization fill the
 * private setters.
 */
using GameShared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ServiceClients.Shared
{
	public class RewardListing
	{
		[JsonProperty("items")]
		public List<Item> Items { get; private set; }

		[JsonProperty("xp")]
		public List<Experience> Experience { get; private set; }
	}
}
