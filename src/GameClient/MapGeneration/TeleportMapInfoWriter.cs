using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Threading.Deferrable;

namespace GameClient.MapGeneration
{
	/// <summary>
	/// Adds nothing to the base writer and shares its behaviour.
	/// </summary>
	public class TeleportMapInfoWriter : DynamicMapPopulationInfoWriter
	{
		public TeleportMapInfoWriter(string objectName, MapRect extents, DynamicMapPopulationMetadata metadata)
			: base(objectName, extents, metadata)
		{
		}
	}
}
