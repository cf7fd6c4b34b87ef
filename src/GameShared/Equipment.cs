/*
 * Validates equipment level requirements. RequiredCastleLevel and RequiredLordLevel must both be
 * present, non-negative and equal to each other. The opposite check rejects a lord level on any
 * item that is not equipment.
 */
namespace GameShared
{
	public class Equipment : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.RequiredLordLevel != null)
			{
				ec.Add(string.Format("Found RequiredLordLevel [{0}] but item is not an equipment.", item.RequiredLordLevel));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (null == item.RequiredCastleLevel)
			{
				ec.Add("Expected a RequiredCastleLevel but didn't find one");
			}
			else
			{
				if (0 > item.RequiredCastleLevel)
				{
					ec.Add(string.Format("Expected a positive value for RequiredCastleLevel but found [{0}]", item.RequiredCastleLevel));
				}
			}

			// The nullable values are compared directly. If one is null and the other is set, this
			// check fails in addition to the missing-value error. If both are null, they compare
			// equal and this check passes.
			if (item.RequiredLordLevel != item.RequiredCastleLevel)
			{
				ec.Add(string.Format("Expected RequiredCastleLevel [{0}] to be equal to RequiredLordLevel [{1}]", item.RequiredCastleLevel, item.RequiredLordLevel));
			}

			if (null == item.RequiredLordLevel)
			{
				ec.Add("Expected a RequiredLordLevel but didn't find one");
			}
			else
			{
				if (0 > item.RequiredLordLevel)
				{
					ec.Add(string.Format("Expected a positive value for RequiredLordLevel but found [{0}]", item.RequiredLordLevel));
				}
			}
		}
	}
}
