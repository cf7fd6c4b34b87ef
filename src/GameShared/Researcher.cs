/*
 * Researcher items are tied to the reserved researcher bag through DefaultBag. One check reports
 * an item found in that bag, and the other reports an item found in any other bag, naming that
 * bag.
 */
namespace GameShared
{
	public class Researcher : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (ReservedDataID.ResearcherBag == item.DefaultBag)
			{
				ec.Add("Only researchers should appear in the researcher bag");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (ReservedDataID.ResearcherBag != item.DefaultBag)
			{
				ec.Add(string.Format("Researchers should appear in the researcher bag, found [{0}]", item.DefaultBag.Name));
			}
		}
	}
}
