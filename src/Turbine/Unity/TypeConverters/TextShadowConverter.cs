namespace Turbine.Unity.TypeConverters
{
	using System.ComponentModel;
	using UI;
	using UnityEngine;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="TextShadowParameters"/>.
	/// </summary>
	public class TextShadowConverter : TextEffectConverter<TextShadowParameters>
	{
		/// <summary>
		/// Creates a instance of <see cref="TextShadowParameters"/>.
		/// </summary>
		/// <param name="distance">Shadow distance.</param>
		/// <param name="color">Shadow color.</param>
		/// <returns>Instance of <see cref="TextShadowParameters"/>.</returns>
		protected override TextShadowParameters CreateEffect(Vector2 distance, Color color) {
			// Supplies the shadow type for the shared text-effect parsing.
			return new TextShadowParameters(distance, color);
		}
	}
}
