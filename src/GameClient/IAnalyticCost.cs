using System.Collections.Generic;

namespace GameClient
{
	/// <summary>
	/// The cost and paid-amount fields of the events that spend currency or items.
	/// </summary>
	public interface IAnalyticCost
	{
		int cost_curr_food { get; set; }
		int cost_curr_wood { get; set; }
		int cost_curr_stone { get; set; }
		int cost_curr_iron { get; set; }
		int cost_curr_gold { get; set; }
		Dictionary<string, int> cost_item { get; set; }
		int paid_curr_food { get; set; }
		int paid_curr_wood { get; set; }
		int paid_curr_stone { get; set; }
		int paid_curr_iron { get; set; }
		int paid_curr_freegold { get; set; }
		int paid_curr_paidgold { get; set; }
		Dictionary<string, int> paid_item { get; set; }
	}
}
