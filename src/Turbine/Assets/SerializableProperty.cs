using UnityEngine;

namespace Turbine.Assets
{
	/// <summary>
	/// One serialized property override of an <see cref="AssetVariant"/>: the property's path on its component,
	/// its <see cref="SerializablePropertyType"/> and its value as text.
	/// </summary>
	[System.Serializable]
	public class SerializableProperty
	{
		[SerializeField]
		private string propertyPath;
		[SerializeField]
		private SerializablePropertyType propertyType;
		[SerializeField]
		private string value;

		public SerializableProperty(string propertyPath, SerializablePropertyType propertyType, string value)
		{
			this.propertyPath = propertyPath;
			this.propertyType = propertyType;
			this.value = value;
		}

		public string PropertyPath => propertyPath;

		public SerializablePropertyType PropertyType => propertyType;

		public string Value => value;

		public SerializableProperty Clone()
		{
			return new SerializableProperty(propertyPath, propertyType, value);
		}
	}
}
