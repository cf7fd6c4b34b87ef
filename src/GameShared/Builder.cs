/*
 * Builder items are tied to the reserved builder bag through DefaultBag. One check reports an item
 * found in that bag, and the other reports an item found in any other bag, naming that bag.
 */
namespace GameShared
{
	public class Builder : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (ReservedDataID.BuilderBag == item.DefaultBag)
			{
				ec.Add("Only builders should appear in the builder bag");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (ReservedDataID.BuilderBag != item.DefaultBag)
			{
				ec.Add(string.Format("Builders should appear in the builder bag, found [{0}]", item.DefaultBag.Name));
			}
		}
	}
}
