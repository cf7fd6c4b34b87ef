/*
 * Maps a MetricType to attributes of one XML element and back. Write always emits Id, Name and the
 * type's full name, emits Rating only when true, and emits MinValue or MaxValue only when set.
 * Read treats a missing Rating as false and a missing bound as null, so these optional attributes
 * round-trip.
 */
using System;
using System.Linq;
using System.Xml;

using Turbine.Devices;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Xml;

namespace Turbine.Devices.Xml
{
	public class MetricTypeXmlFormat : XmlObjectFormat<MetricType>
	{
		private const string IdAttribute = "Id";
		private const string NameAttribute = "Name";
		private const string TypeAttribute = "Type";
		private const string MinValueAttribute = "MinValue";
		private const string MaxValueAttribute = "MaxValue";
		private const string IsRatingAttribute = "Rating";

		public override MetricType Read(ISerializationContext context, XmlElement element)
		{
			Argument.IsNotNull(element, nameof(element));

			var id = element.GetAttribute(IdAttribute);
			var name = element.GetAttribute(NameAttribute);
			// Write stores FullName without the assembly, so a name Type.GetType cannot resolve is
			// looked up in the loaded assemblies.
			var typeName = element.GetAttribute(TypeAttribute);
			var type = Type.GetType(typeName);
			if (type == null && typeName.Length > 0)
				type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);

			int? minValue = null;
			int? maxValue = null;

			// A bound that is present but not an integer makes int.Parse throw rather than fall
			// back to null. Both Read and Write use the current culture.
			if (element.HasAttribute(MinValueAttribute))
				minValue = int.Parse(element.GetAttribute(MinValueAttribute));
			if (element.HasAttribute(MaxValueAttribute))
				maxValue = int.Parse(element.GetAttribute(MaxValueAttribute));

			// GetAttribute gives an empty string for a missing attribute, so no Rating means
			// false. ToLower makes "True" count as well.
			var isRating = element.GetAttribute(IsRatingAttribute).ToLower().Equals("true");

			return new MetricType(id, name, type, minValue, maxValue, isRating);
		}

		public override void Write(ISerializationContext context, XmlElement element, MetricType instance)
		{
			Argument.IsNotNull(element, nameof(element));
			Argument.IsNotNull(instance, nameof(instance));

			element.SetAttribute(IdAttribute, instance.Id);
			element.SetAttribute(NameAttribute, instance.Name);
			element.SetAttribute(TypeAttribute, instance.Type.FullName);

			if (instance.IsRating)
				element.SetAttribute(IsRatingAttribute, "true");
			if (instance.MinValue != null)
				element.SetAttribute(MinValueAttribute, instance.MinValue.Value.ToString());
			if (instance.MaxValue != null)
				element.SetAttribute(MaxValueAttribute, instance.MaxValue.Value.ToString());
		}
	}
}
