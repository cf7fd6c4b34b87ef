/*
 * Player-owned map node that stores a quantity snapshot with its update time and maximum, a
 * per-second change rate, and the window the rate applies in. Nothing here computes the current
 * quantity from them.
 */
using System;

namespace GameShared.Map
{
	// This class is able to be serialized with the MapObjectConverter
	public class PlayerKeepNode : OwnedMapNode, IQuantifiedMapNode
	{
		/// <summary>
		/// Every field starts at its default, so a node with no data has zero quantity, zero rate
		/// and DateTime.MinValue times.
		/// </summary>
		protected DateTime quantityUpdatedTime = default(DateTime);
		protected DateTime changeRateStart = default(DateTime);
		protected DateTime changeRateEnd = default(DateTime);
		protected double changeRatePerSecond = default(double);
		protected long quantity = default(long);
		protected long maxQuantity = default(long);

		public long Quantity { get => quantity; set => SetProperty(ref quantity, value); }
		public long MaxQuantity { get => maxQuantity; set => SetProperty(ref maxQuantity, value); }
		public DateTime QuantityUpdatedTime { get => quantityUpdatedTime; set => SetProperty(ref quantityUpdatedTime, value); }
		public double ChangeRatePerSecond { get => changeRatePerSecond; set => SetProperty(ref changeRatePerSecond, value); }
		public DateTime ChangeRateStart { get => changeRateStart; set => SetProperty(ref changeRateStart, value); }
		public DateTime ChangeRateEnd { get => changeRateEnd; set => SetProperty(ref changeRateEnd, value); }
	}
}
