/*
 * Validates currency items. Every currency except gold needs a positive conversion rate and
 * exponent, every currency must sit in the wallet bag, and a castle level, if one is given, must
 * not be negative.
 */
namespace GameShared
{
	public class Currency : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (ReservedDataID.WalletBag == item.DefaultBag)
			{
				ec.Add("Only currencies should appear in the wallet");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			// The reserved gold item skips both conversion checks, so a zero or negative rate on
			// gold adds no error.
			if (item.DID != ReservedDataID.CurrencyGold)
			{
				if (item.GoldConversion <= 0)
				{
					ec.Add(string.Format("Gold Conversion rate must be positive. Found {0}", item.GoldConversion));
				}

				if(item.GoldConversionExponent <= 0)
				{
					ec.Add(string.Format("Gold Conversion Exponent must be positive. Found {0}", item.GoldConversionExponent));
				}
			}

			if (ReservedDataID.WalletBag != item.DefaultBag)
			{
				ec.Add(string.Format("Currencies should appear in the wallet, found [{0}]", item.DefaultBag.Name));
			}

			// RequiredCastleLevel is nullable. Null passes, and so does zero, because only values
			// below zero are reported.
			if (item.RequiredCastleLevel != null && 0 > item.RequiredCastleLevel)
			{
				ec.Add(string.Format("Expected a non-negative value for RequiredCastleLevel but found [{0}]", item.RequiredCastleLevel));
			}
		}
	}
}
