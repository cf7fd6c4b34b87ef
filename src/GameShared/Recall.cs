/*
 * A recall item needs a positive RecallDuration and must be in the reserved item bag, compared by
 * bag ID. Any other item with a non-zero RecallDuration is reported, unless its ItemType is
 * "RallyRecall".
 */
namespace GameShared
{
	public class Recall : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.RecallDuration != 0 && item.ItemType != "RallyRecall")
			{
				ec.Add(string.Format("Item has a Recall Duration [{0}] but isn't a recall item.", item.RecallDuration));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (item.RecallDuration <= 0)
			{
				ec.Add(string.Format("Recall Item doesn't have a positive Recall Duration [{0}].", item.RecallDuration));
			}

			if (item.DefaultBag.ID != ReservedDataID.ItemBag.ID)
			{
				ec.Add(string.Format("Recall Item in bag [{0}]. Must be in the [item] bag.", item.DefaultBag.Name));
			}

		}
	}
}
