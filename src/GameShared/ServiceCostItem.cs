/*
 * Ties four reserved IDs (banner change, name change, allegiance tag change and avatar change) to
 * this type. An item with a listed ID needs a positive gold conversion rate and an exponent of
 * exactly 1. Those two checks run only when the ID is listed, so an unlisted item gets just the
 * one mismatch error.
 */
using System.Collections.Generic;

namespace GameShared
{
	public class ServiceCostItem : ItemType
	{
		public static HashSet<DataID> ValidServiceCostItemDataIDs = new HashSet<DataID>
		{
			ReservedDataID.BannerChange,
			ReservedDataID.NameChange,
			ReservedDataID.AllegianceTagChange,
			ReservedDataID.AvatarChange,
		};

		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (ValidServiceCostItemDataIDs.Contains(item.DID))
			{
				ec.Add("Item is a service cost item but not marked as such.");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (!ValidServiceCostItemDataIDs.Contains(item.DID))
			{
				ec.Add("Item is not a service cost item but is marked as such.");
			}
			else
			{
				if (item.GoldConversion <= 0)
				{
					ec.Add(string.Format("Gold Conversion rate must be positive. Found {0}", item.GoldConversion));
				}

				if(item.GoldConversionExponent != 1)
				{
					ec.Add(string.Format("Gold Conversion Exponent must be one. Found {0}", item.GoldConversionExponent));
				}
			}
		}
	}
}
