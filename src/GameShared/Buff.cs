/*
 * Checks item definitions against buff rules, adding messages to the ErrorCollector instead of
 * throwing, so one pass can report every broken rule for an item.
 */
namespace GameShared
{
	public class Buff : ItemType
	{

		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (0 < item.Duration)
			{
				ec.Add("Only Buff items are allowed durations");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			PropertyModderTable pum = StaticDataProvider.Get<PropertyModderTable>();
			PropertyModder mod = pum.Get((long)item.DID);
			// A missing modder entry and an entry with no property mods both count as undefined
			// properties.
			if (mod == null || mod.PropMods.Count == 0)
			{
				ec.Add("Buff items must define properties");
			}

			if (item.Duration <= 0)
			{
				ec.Add("Buff items must have a duration");
			}
		}

	}
}
