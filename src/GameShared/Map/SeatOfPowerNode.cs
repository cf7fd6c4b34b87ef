using System;

namespace GameShared.Map
{
	/// <summary>
	/// Represents a node of a seat of power, with a given quantity
	/// </summary>
	public class SeatOfPowerNode : OwnedMapNode, IQuantifiedMapNode
	{
        /// <summary>
        /// These fields are protected, so subclasses can write them directly and bypass SetProperty
        /// and anything it does on change.
        /// </summary>
        protected DateTime quantityUpdatedTime;
        protected DateTime changeRateStart;
        protected DateTime changeRateEnd;
        protected double changeRatePerSecond;
        protected long quantity;
        protected long maxQuantity;

		/// <summary>
		/// The current quantity of the node.
		/// </summary>
		public long Quantity
		{
			get { return quantity; }
			set
            {
                // Each setter passes its own property name as a string. Keep these strings in step
                // when renaming a property.
                SetProperty(ref quantity, value, "Quantity");
            }
		}

        /// <summary>
        /// The maximum quantity of the node.
        /// </summary>
        public long MaxQuantity
        {
            get { return maxQuantity; }
            set
            {
                SetProperty(ref maxQuantity, value, "MaxQuantity");
            }
        }

        /// <summary>
        /// When the quantity for this node was last updated.
        /// </summary>
        public DateTime QuantityUpdatedTime
        {
            get { return quantityUpdatedTime; }
            set
            {
                SetProperty(ref quantityUpdatedTime, value, "QuantityUpdatedTime");
            }
        }

        /// <summary>
        /// If the node is in a draining or capping state, the rate (per second) of that state change.
        /// </summary>
        public double ChangeRatePerSecond
        {
            get { return changeRatePerSecond; }
            set { SetProperty(ref changeRatePerSecond, value, "ChangeRatePerSecond"); }
        }

        /// <summary>
        /// Start time of the current capping/draining change. 
        /// </summary>
        public DateTime ChangeRateStart
        {
            get { return changeRateStart; }
            set { SetProperty(ref changeRateStart, value, "ChangeRateStart"); }
        }
        
         /// <summary>
        /// End time of the current capping/draining change. 
        /// </summary>
       public DateTime ChangeRateEnd
        {
            get { return changeRateEnd; }
            set { SetProperty(ref changeRateEnd, value, "ChangeRateEnd"); }
        }
	}
}
