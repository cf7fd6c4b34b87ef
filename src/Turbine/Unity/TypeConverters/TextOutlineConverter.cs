namespace Turbine.Unity.TypeConverters
{
	using System.ComponentModel;
	using UI;
	using UnityEngine;

	/// <summary>
	/// Represents a <see cref="TypeConverter"/> for <see cref="TextOutlineParameters"/>.
	/// </summary>
	public class TextOutlineConverter : TextEffectConverter<TextOutlineParameters>
	{
		/// <summary>
		/// Creates a instance of <see cref="TextOutlineParameters"/>.
		/// </summary>
		/// <param name="distance">Outline distance.</param>
		/// <param name="color">Outline color.</param>
		/// <returns>Instance of <see cref="TextOutlineParameters"/>.</returns>
		protected override TextOutlineParameters CreateEffect(Vector2 distance, Color color) {
			// Supplies the outline type for the shared text-effect parsing.
			return new TextOutlineParameters(distance, color);
		}
	}
}
