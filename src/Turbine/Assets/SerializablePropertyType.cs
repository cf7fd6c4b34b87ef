namespace Turbine.Assets
{
	/// <summary>
	/// Defines the different types of serializable properties.
	/// </summary>
	public enum SerializablePropertyType
	{
		/// <summary>
		/// No type is valid (this is usually an error).
		/// </summary>
		Generic = -1,

		/// <summary>
		/// The property contains an integer.
		/// </summary>
		Integer = 0,

		/// <summary>
		/// The property contains a boolean.
		/// </summary>
		Boolean,

		/// <summary>
		/// The property contains a float.
		/// </summary>
		Float,

		/// <summary>
		/// The property contains a string.
		/// </summary>
		String,

		/// <summary>
		/// The property contains a color.
		/// </summary>
		Color,

		/// <summary>
		/// The property contains a reference to another property (serialized as an integer).
		/// </summary>
		ObjectReference,

		/// <summary>
		/// The property contains a LayerMask value (this differs from a regular enum in that many values can be
		/// selected).
		/// </summary>
		LayerMask,

		/// <summary>
		/// The property contains an enumeration value (which is the index at runtime).
		/// </summary>
		Enum,

		/// <summary>
		/// The property contains a vector with two values.
		/// </summary>
		Vector2,

		/// <summary>
		/// The property contains a vector with three values.
		/// </summary>
		Vector3,

		/// <summary>
		/// The property contains a vector with four values.
		/// </summary>
		Vector4,

		/// <summary>
		/// The property contains a rectangle.
		/// </summary>
		Rect,

		/// <summary>
		/// The property contains the size of the parent array.
		/// </summary>
		ArraySize,

		/// <summary>
		/// The property contains a character.
		/// </summary>
		Character,

		/// <summary>
		/// The property contains an animation curve.
		/// </summary>
		AnimationCurve,

		/// <summary>
		/// The property contains bounds for a bounding box.
		/// </summary>
		Bounds,

		/// <summary>
		/// The property contains a color gradient.
		/// </summary>
		Gradient,

		/// <summary>
		/// The property contains a quaternion (which internally may be represented differently.
		/// </summary>
		Quaternion
	}
}
