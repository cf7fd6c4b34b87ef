/*
 * Adds to the base tile action check a rule that the player's own allegiance has a Height of at
 * least 4.
 */
using Turbine;
using GameClient.Allegiance;
using GameShared.Map;

public class TileActionAllegianceLeaderButtonBox : TileActionButtonBox
{
	protected override bool AdditionalCheck(NodeTypeMetadata node)
	{
		AllegianceModel allegiance = ServiceProviderExtensions.GetRequiredService<AllegianceModel>( ServiceProvider.Current );
		return allegiance.MyAllegiance.Height >= 4;
	}
}
