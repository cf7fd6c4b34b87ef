using GameShared.MapGeneration;
using Newtonsoft.Json;

namespace GameShared
{
	/// <summary>
	/// One row of the tile selector sheet: which display tile selector a biome uses.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TileSelectorInfo : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField]
		public Biome Biome { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public TileSelectorKeyword Selector { get; private set; }
	}
}
