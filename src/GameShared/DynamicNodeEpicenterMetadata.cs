/*
 * Holds one epicenter position read from the Metadata sheet, exposed both as raw X and Y floats
 * and as a map coordinate.
 */
using GameShared.Map;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class DynamicNodeEpicenterMetadata : StaticDataObject
	{
		[JsonProperty]
		[WorksheetField] public float CenterX { get; private set; }

		[JsonProperty]
		[WorksheetField] public float CenterY { get; private set; }

		/// <summary>
		/// Built fresh on each access and not serialized, since it lacks JsonProperty.
		/// </summary>
		public MapCoord CenterCoord => new MapCoord(CenterX, CenterY);

		public override string MainSheet
		{
			get { return "Metadata"; }
		}
	}
}
