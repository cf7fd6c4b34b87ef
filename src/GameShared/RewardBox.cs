/*
 * A reward box needs a valid RewardDID that TryGet finds in the RewardTable. An invalid DID and an
 * unknown DID produce different errors. Any other item type must leave RewardDID invalid.
 */
namespace GameShared
{
	public class RewardBox : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if(item.RewardDID.IsValid())
			{
				ec.Add(string.Format("Found RewardDID[{0}] on an item that is not a RewardBox",item.RewardDID.Name));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (!item.RewardDID.IsValid())
			{
				ec.Add("RewardBox is missing RewardDID");
			}
			else
			{
				RewardTable rewardTable = StaticDataProvider.Get<RewardTable>();
				Reward reward = null;
				if (!rewardTable.TryGet(item.RewardDID, out reward))
				{
					ec.Add(string.Format("Reward DID {0} cannot be found in the RewardTable.", item.RewardDID.Name));
				}
			}
		}
	}
}
