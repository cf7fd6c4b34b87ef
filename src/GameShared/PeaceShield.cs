/*
 * Checks item definitions against peace shield rules by reporting problems with ShieldDuration to
 * the ErrorCollector rather than stopping at the first failure.
 */
namespace GameShared
{
	public class PeaceShield : ItemType
	{

		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			// Any nonzero value fails here, including a negative one.
			if (item.ShieldDuration != 0)
			{
				ec.Add(string.Format("ShieldDuration[{0}] set but not a PeaceShield", item.ShieldDuration));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec) 
		{
			if (item.ShieldDuration <= 0)
			{
				ec.Add(string.Format("PeaceShields must have a nonzero, positive Shield Duration. Found {0}", item.ShieldDuration));
			}
		}

	}
}
