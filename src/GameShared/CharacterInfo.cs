/*
 * Static data row for a character, holding its display name, image and icon read from worksheet
 * columns and serialized to JSON.
 */
using Turbine.Resources;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CharacterInfo: StaticDataObject, ICharacterInfo
	{
		[JsonProperty]
		[WorksheetField("Name")]
		public string Name { get; set; }

		[JsonProperty]
		[WorksheetField("Image")]
		public string Image { get; set; }

		[JsonProperty]
		[WorksheetField("Icon")]
		public string Icon { get; set; }
	}
}
