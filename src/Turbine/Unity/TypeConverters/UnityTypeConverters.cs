namespace Turbine.Unity.TypeConverters
{
	using System;
	using System.ComponentModel;
	using UI;
	using UnityEngine;

	/// <summary>
	/// Represents a mechanism for registering <see cref="TypeConverter"/>s for various Unity Types.
	/// </summary>
	public static class UnityTypeConverters
	{
		/// <summary>
		/// This flag is not synchronised, so concurrent first calls can both register.
		/// </summary>
		static bool hasRegistered;

		/// <summary>
		/// Registers the type converters.
		/// </summary>
		public static void RegisterTypeConverters() {
			if (hasRegistered) {
				return;
			}
			
			// The flag is set before registering, so a later call returns early even if a
			// registration below throws.
			hasRegistered = true;
			// Convert Types
			TypeDescriptor.AddAttributes(typeof(Color), new TypeConverterAttribute(typeof(ColorConverter).GetQualifiedNameAndAssemblyName()));
			TypeDescriptor.AddAttributes(typeof(Vector2), new TypeConverterAttribute(typeof(Vector2Converter).GetQualifiedNameAndAssemblyName()));
			TypeDescriptor.AddAttributes(typeof(Vector3), new TypeConverterAttribute(typeof(Vector3Converter).GetQualifiedNameAndAssemblyName()));
			
			TypeDescriptor.AddAttributes(typeof(Quaternion), new TypeConverterAttribute(typeof(QuaternionConverter).GetQualifiedNameAndAssemblyName()));
		}
		
		/// <summary>
		/// Gets a <see cref="TypeConverter"/> for the specified <see cref="Type"/>.
		/// </summary>
		/// <param name="type"><see cref="Type"/> to retrieve converter for.</param>
		/// <returns><see cref="TypeConverter"/> for <see cref="Type"/>.</returns>
		public static TypeConverter GetConverter(Type type) {
			RegisterTypeConverters();
			// The converter type is read from the TypeConverterAttribute registered for the type,
			// and a new instance is created on every call.
			var descriptor = TypeDescriptor.GetProvider(type).GetTypeDescriptor(type);
			var typeConverterAttribute = (TypeConverterAttribute)descriptor.GetAttributes()[typeof(TypeConverterAttribute)];
			var converterType = Type.GetType(typeConverterAttribute.ConverterTypeName);
			if (converterType != null) {
				return (TypeConverter)Activator.CreateInstance(converterType);
			}

			// Falls back to the standard lookup when the attribute's type name cannot be resolved.
			return TypeDescriptor.GetConverter(type);
		}
	}
}
