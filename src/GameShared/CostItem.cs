/*
 * Checks a cost item against three rules: a positive gold conversion rate, a positive exponent,
 * and the reserved item bag. Each failed rule adds its own message, so one item can yield up to
 * three errors. The opposite-direction check is empty and reports nothing.
 */
namespace GameShared
{
	public class CostItem : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (item.GoldConversion <= 0)
			{
				ec.Add(string.Format("Gold Conversion rate must be positive. Found {0}", item.GoldConversion));
			}

			if(item.GoldConversionExponent <= 0)
			{
				ec.Add(string.Format("Gold Conversion Exponent must be positive. Found {0}", item.GoldConversionExponent));
			}

			if (ReservedDataID.ItemBag != item.DefaultBag)
			{
				ec.Add(string.Format("Cost Items should go in the 'item' bag, found [{0}]", item.DefaultBag.Name));
			}

		}
	}
}
