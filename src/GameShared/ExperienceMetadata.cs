/*
 * Defines one experience definition, imported from a worksheet and serialised to JSON, that points
 * at progressions by DataID, plus the table that holds these definitions. Verification checks that
 * the experience-per-level progression never decreases and that the level-up reward progression is
 * well formed.
 */
using Newtonsoft.Json;
using System;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ExperienceMetadata : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField("ExperienceRequirementsProgression")]
		public DataID ExperienceRequiredPerLevelProgression { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public string Name { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public string Icon { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID AllegianceBubbleUpProgression { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID LevelUpRewardsProgression { get; private set; }

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			// Each check gets its own ec.Call context, labelled with the check and the
			// progression's name, so an error can be traced to the progression that failed.
			// AllegianceBubbleUpProgression is not checked here.
			ProgressionVerifier.VerifyNonDecreasingProgression<long>(ExperienceRequiredPerLevelProgression, ec.Call(string.Format("VerifyNonDecreasing ExperienceRequiredPerLevelProgression {0}", ExperienceRequiredPerLevelProgression.Name)));
			ProgressionVerifier.VerifyRewardProgression(LevelUpRewardsProgression, ec.Call(string.Format("VerifyReward LevelUpRewardsProgression {0}", LevelUpRewardsProgression.Name)));
		}
	}

	[WorksheetExtraImporters(new Type[] { typeof(LordPowerTable) })]
	public class ExperienceMetadataTable : StaticDataObjectTable<ExperienceMetadata>, IAssetBundleManifestGenerator { }
}
