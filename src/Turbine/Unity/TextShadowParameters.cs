using System.ComponentModel;
using Turbine.Unity.TypeConverters;
using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// The distance and colour of a text shadow.
	/// </summary>
	[TypeConverter(typeof(TextShadowConverter))]
	public class TextShadowParameters : TextEffectParameters
	{
		public TextShadowParameters(Vector2 distance, Color color)
			: base(distance, color)
		{
		}
	}
}
