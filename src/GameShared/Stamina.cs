/*
 * A stamina item needs a Stamina value above zero. Every other item type must leave Stamina at
 * exactly 0.
 */
namespace GameShared
{
	public class Stamina : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.Stamina != 0)
			{
				ec.Add(string.Format("Non-stamina item has stamina[{0}] expected 0.", item.Stamina));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (0 >= item.Stamina)
			{
				ec.Add(string.Format("Stamina must be positive and non-zero, instead found [{0}]", item.Stamina));
			}
		}
	}
}
