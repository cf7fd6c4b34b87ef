/*
 * Pairs an item ID with an amount, kept both as a whole count and as a possibly fractional real
 * amount. Setting either property updates the other. Only Item and Quantity are serialized, so a
 * fractional part does not survive JSON.
 */
using System;

namespace GameShared
{
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class ItemQuantity
    {
		private long quantity;
		private double realQuantity;	// to keep track of actual amount, which might be truncated

		[Newtonsoft.Json.JsonProperty]
        public DataID Item { get; set; }

		[Newtonsoft.Json.JsonProperty]
        public long Quantity
        {
			get { return this.quantity; }
			set
			{
				this.quantity = value;
				this.realQuantity = value;
			}
        }
		
		public double RealQuantity
		{
			get { return this.realQuantity; }
			set 
			{ 
				this.realQuantity = value; 
				// The cast truncates toward zero: 2.7 stores 2 and -2.7 stores -2.
				this.quantity = (long)value;
			}

		}

        public ItemQuantity(DataID type, long amount)
        {
            this.Item = type;
			Quantity = amount;
        }

		public override string ToString()
		{
			return String.Format("{0} : {1}", this.Item.Name, this.RealQuantity);
		}

		public override bool Equals(object i_obj)
		{
			if (i_obj == null || !(i_obj is ItemQuantity))
				return false;

			ItemQuantity temp = (ItemQuantity)i_obj;
			// Compares the real amount, so 2.0 and 2.5 of the same item differ even though both
			// have Quantity 2. Equal real amounts always share Quantity, which keeps GetHashCode
			// consistent with this check.
			return this.Item.Equals(temp.Item) && this.RealQuantity == temp.RealQuantity;
		}

		public override int GetHashCode()
		{
			return Item.GetHashCode() ^ Quantity.GetHashCode();
		}
    }
}
