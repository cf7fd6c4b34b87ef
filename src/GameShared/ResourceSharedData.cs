/*
 * Describes a gatherable resource: the item it yields, plus progression IDs that map a level to an
 * amount, a required level and an optional bonus reward. Each getter fetches ProgressionTable,
 * ItemTable or RewardTable through StaticDataProvider on every call rather than caching it, so
 * static data must already be loaded. Verify reports every missing or dangling reference to the
 * collector instead of stopping at the first one.
 */
using Newtonsoft.Json;
using System;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ResourceSharedData : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField]
		public bool Enabled { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID ResourceItem { get; private set; }

		/// <summary>
		/// These progression IDs are private and are only used through the getters below, which
		/// resolve them for a given level.
		/// </summary>
		[JsonProperty]
		[WorksheetField]
		private DataID AmountProgression { get; set; }

		[JsonProperty]
		[WorksheetField]
		private DataID LevelRequiredProgression { get; set; }

		[JsonProperty]
		[WorksheetField]
		private DataID AdditionalRewardProgression { get; set; }

		[JsonProperty]
		[WorksheetField]
		private DataID GatheringSpeedBuffProperty { get; set; }

		[JsonProperty]
		[WorksheetField]
		public string DensityMap { get; private set; }

		public long GetMaxLevel()
		{
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			IProgression<long> amountProgression = progressionTable.Get<long>(AmountProgression);

			long maxLevel;
			// A progression that reports no maximum is treated as unbounded, and int.MaxValue is
			// returned, widened to long.
			if (amountProgression.InqMax(out maxLevel) == false)
			{
				return int.MaxValue;
			}

			return maxLevel;
		}
		
		public long GetAmount(long level)
		{
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			IProgression<long> amountProgression = progressionTable.Get<long>(AmountProgression);
			return amountProgression.GetValue(level);
		}

		public long GetResourceWeight()
		{
			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
			Item resourceItem;
			// Unlike Verify, which only records the problem, this getter throws when the item is
			// missing, because there is no weight to return.
			if (itemTable.TryGet(ResourceItem, out resourceItem) == false)
			{
				throw new Exception(string.Format("Error: resource not found: {0}", ResourceItem));
			}
			return resourceItem.Weight;
		}

		public long GetRequiredLevel(long level)
		{
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			IProgression<long> levelRequiredProgression = progressionTable.Get<long>(LevelRequiredProgression);
			return levelRequiredProgression.GetValue(level);
		}

		public Reward GetAdditionalReward(long level)
		{
			// No bonus configured yields null, and so does a reward ID that is not in RewardTable,
			// so callers must handle null.
			if (DataID.Invalid == AdditionalRewardProgression)
			{
				return null;
			}

			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			IProgression<DataID> rewardProgression = progressionTable.Get<DataID>(AdditionalRewardProgression);

			DataID rewardID = rewardProgression.GetValue(level);

			RewardTable rewardTable = StaticDataProvider.Get<RewardTable>();
			Reward reward;
			if (rewardTable.TryGet(rewardID, out reward) == false)
			{
				return null;
			}
			return reward;
		}

		/// <summary>
		/// Checks carry on after each failure, so one Verify pass lists every problem. The amount
		/// and required-level progressions are resolved as long, the same type the getters use.
		/// </summary>
		public override void Verify(ErrorCollector collector)
		{
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();

			if (DataID.Invalid == ResourceItem)
			{
				collector.Add("No resource item specified.");
			}

			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
			Item resourceItem;
			if (itemTable.TryGet(ResourceItem, out resourceItem) == false)
			{
				collector.Add(string.Format("Error: resource not found: {0}", ResourceItem));
			}
			else if (resourceItem.Weight <= 0)
			{
				// Weight must be at least 1, and a zero or negative weight is reported. An item
				// that cannot be found gets only the not-found error above.
				collector.Add(string.Format("Expecting resource[{0}] to have a positive, non-zero weight, found [{1}]", resourceItem.DID.Name, resourceItem.Weight));
			}
			
			if (DataID.Invalid == AmountProgression)
			{
				collector.Add("No amount progression specified.");
			}
			else if(progressionTable.Get<long>(AmountProgression) == null)
			{
				collector.Add(string.Format("Failed to get amount progression: {0}", AmountProgression));
			}

			if (DataID.Invalid == LevelRequiredProgression)
			{
				collector.Add("No required level progression specified.");
			}
			else if(progressionTable.Get<long>(LevelRequiredProgression) == null)
			{
				collector.Add(string.Format("Failed to get required level progression: {0}", LevelRequiredProgression));
			}

			// The bonus reward progression is optional, so it is verified only when it is set.
			if (DataID.Invalid != AdditionalRewardProgression)
			{
				ProgressionVerifier.VerifyRewardProgression(AdditionalRewardProgression, collector.Call(string.Format("VerifyReward AdditionalRewardProgression {0}", AdditionalRewardProgression.Name)));
			}

			CalculationTable calculationTable = StaticDataProvider.Get<CalculationTable>();
			// The gathering buff is optional too, but when it is set it must name a calculation
			// that exists in CalculationTable.
			if (GatheringSpeedBuffProperty != DataID.Invalid && !calculationTable.ContainsCalculation(GatheringSpeedBuffProperty))
			{
				collector.Add(string.Format("Resource gathering buff does not exist: {0}", GatheringSpeedBuffProperty.Name));
			}

			// A null string and an empty string both count as missing.
			if (string.IsNullOrEmpty(DensityMap))
			{
				collector.Add("No density map specified.");
			}
			
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraImporters(new Type[] { typeof(GameShared.Map.NodeToTypeTable), typeof(SoundAssociationTable) })]
	public class ResourcesSharedDataTable : StaticDataObjectTable<ResourceSharedData> { }
}
