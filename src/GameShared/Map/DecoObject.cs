/*
 * A serializable map decoration: a type ID plus a rectangle that can be moved by an offset and
 * clamped to fit inside given bounds.
 */
using System;
using Newtonsoft.Json;

namespace GameShared.Map
{
	[JsonObject(MemberSerialization.OptIn)]
	[JsonConverter(typeof(MapObjectConverter))]
	public class DecoObject : IMapObject
	{
		[JsonProperty]
		public MapRect Extents
		{
			get => m_rect;
			private set => m_rect = value;
		}
		
		[JsonProperty]
		public DataID TypeID { get; private set; }

		public long InstanceID { get; set; }

		MapRect m_rect;
		
		public DecoObject(DataID id, MapRect rect)
		{
			TypeID = id;
			Extents = rect;
		}
		
		#region Movement

		public void Shift(float xOffset, float yOffset)
		{
			m_rect.Shift(xOffset, yOffset);
		}

		public void Shift(MapCoord offset)
		{
			Shift(offset.x, offset.y);
		}

		public void ClampToExtents(MapRect extents)
		{
			// Clamps the left edge to the range [extents.Min.x, extents.MaxX - Width] so the whole
			// rect stays inside. For example, X 95, Width 10 and MaxX 100 give X 90.
			m_rect.X = Math.Min(Math.Max(m_rect.X, extents.Min.x), extents.MaxX - m_rect.Width);
			m_rect.Y = Math.Min(Math.Max(m_rect.Y, extents.Min.y), extents.MaxY - m_rect.Height);
		}

		#endregion
	}
}
