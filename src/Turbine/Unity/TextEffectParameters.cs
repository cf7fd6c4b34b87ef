using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// The distance and colour of a text effect (outline or shadow).
	/// </summary>
	public abstract class TextEffectParameters
	{
		public Vector2 Distance { get; }

		public Color Color { get; }

		protected TextEffectParameters(Vector2 distance, Color color)
		{
			Distance = distance;
			Color = color;
		}
	}
}
