using System.ComponentModel;
using Turbine.Unity.TypeConverters;
using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// The distance and colour of a text outline.
	/// </summary>
	[TypeConverter(typeof(TextOutlineConverter))]
	public class TextOutlineParameters : TextEffectParameters
	{
		public TextOutlineParameters(Vector2 distance, Color color)
			: base(distance, color)
		{
		}
	}
}
