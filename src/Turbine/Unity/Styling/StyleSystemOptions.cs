/*
 * An immutable set of three flags: whether to listen for style definition property changes,
 * whether to listen for definitions collection changes, and whether to track active rules.
 */
namespace Turbine.Unity.Styling
{
	public class StyleSystemOptions
	{
		public StyleSystemOptions(
			bool shouldListenForStyleDefinitionPropertyChanges,
			bool shouldListenForStyleDefinitionsCollectionChanges,
			bool trackActiveRules)
		{
			ShouldListenForStyleDefinitionPropertyChanges = shouldListenForStyleDefinitionPropertyChanges;
			ShouldListenForStyleDefinitionsCollectionChanges = shouldListenForStyleDefinitionsCollectionChanges;
			TrackActiveRules = trackActiveRules;
		}

		public bool ShouldListenForStyleDefinitionPropertyChanges { get; }

		public bool ShouldListenForStyleDefinitionsCollectionChanges { get; }

		public bool TrackActiveRules { get; }

		/// <summary>
		/// Default turns all three on; NotificationsOff below turns all three off.
		/// </summary>
		public static readonly StyleSystemOptions Default = new StyleSystemOptions(true, true, true);

		public static readonly StyleSystemOptions NotificationsOff = new StyleSystemOptions(false, false, false);
	}
}
