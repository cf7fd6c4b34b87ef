/*
 * One claimed purchase as returned for an offer claim: the items and experience granted, the
 * product and transaction ids, and when the claim was first attempted, read from snake_case keys.
 */
using Newtonsoft.Json;
using ServiceClients.Shared;
using System;

namespace ServiceClients.Offer.Response
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ClaimedPurchase
	{
		[JsonProperty("items")]
		public Item[] ItemsGiven { get; set; }

		[JsonProperty("xp")]
		public Experience[] XpGiven { get; set; }

		[JsonProperty("product_id")]
		public string ProductId { get; set; }

		[JsonProperty("transaction_id")]
		public string TransactionId { get; set; }

		[JsonProperty("first_attempt_time")]
		public DateTime FirstAttemptTime { get; set; }
	}
}
