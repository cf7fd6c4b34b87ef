/*
 * Leveled map node that carries the same quantity and change-rate fields as a keep, plus an owner
 * and an allegiance.
 */
using System;

namespace GameShared.Map
{
	// This class can be serialized using the MapObjectConverter
	public class ResourceNode : LeveledMapNode, IQuantifiedMapNode, IOwnedMapNode
	{
		protected DateTime quantityUpdatedTime;
		protected DateTime changeRateStart;
		protected DateTime changeRateEnd;
		protected double changeRatePerSecond;
		protected long quantity;
		protected long maxQuantity;
		protected Guid owner;
		protected Guid allegianceId;

		public Guid Owner { get => owner; set => SetProperty(ref owner, value); }
		public long Quantity { get => quantity; set => SetProperty(ref quantity, value); }
		public long MaxQuantity { get => maxQuantity; set => SetProperty(ref maxQuantity, value); }
		/// <summary>
		/// Unlike OwnedMapNode, the allegiance here is a stored value that is set directly rather
		/// than read from the metadata cache. Setting Owner raises no notification for
		/// AllegianceId, so the two must be kept in step by whoever sets them.
		/// </summary>
		public Guid AllegianceId { get => allegianceId; set => SetProperty(ref allegianceId, value); }
		public DateTime QuantityUpdatedTime { get => quantityUpdatedTime; set => SetProperty(ref quantityUpdatedTime, value); }
		public double ChangeRatePerSecond { get => changeRatePerSecond; set => SetProperty(ref changeRatePerSecond, value); }
		public DateTime ChangeRateStart { get => changeRateStart; set => SetProperty(ref changeRateStart, value); }
		public DateTime ChangeRateEnd { get => changeRateEnd; set => SetProperty(ref changeRateEnd, value); }
	}
}
