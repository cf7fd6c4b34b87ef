/*
 * Converts a BuildMapEnvironment to and from a flat XML element in which every value is an
 * attribute. Named values accept several spellings on input. Every other attribute is also
 * collected into a Properties dictionary, so unknown attributes survive a read-then-write cycle.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class BuildMapEnvironmentXmlFormat : XmlObjectFormat<BuildMapEnvironment>
	{
		private const string EnvironmentElement = "Environment";
		/// <summary>
		/// Read passes the whole list to GetFirstAttributeWithValue, while Write uses only the
		/// first entry. The same holds for the three arrays below.
		/// </summary>
		private readonly string[] IdAttributes = new[] { "Id", "id", "Name", "name" };
		private readonly string[] ContentAttributes = new[] { "Content", "content" };
		private readonly string[] EnvironmentConfigurationAttributes = new[] { "EnvConfig", "envconfig" };
		private readonly string[] StaticDataAttributes = new[] { "StaticData", "staticdata", "staticData" };


		public BuildMapEnvironmentXmlFormat(Action<DependencyInjection.IServiceCollection> configureServices = null) : base(configureServices)
		{
		}

		public BuildMapEnvironmentXmlFormat(Action<DependencyInjection.IServiceCollection> configureReaderServices, Action<DependencyInjection.IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices)
		{
		}

		public override string GetPreferredElementName(object instance) => EnvironmentElement;

		public override BuildMapEnvironment Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			var id = element.GetFirstAttributeWithValue(IdAttributes);
			var content = element.GetFirstAttributeWithValue(ContentAttributes);
			var environmentConfiguration = element.GetFirstAttributeWithValue(EnvironmentConfigurationAttributes);
			var staticData = element.GetFirstAttributeWithValue(StaticDataAttributes);

			// Only the Id and Content spellings are excluded, and the check is case-sensitive, so
			// EnvConfig, StaticData and any other attribute also end up in Properties. Example:
			// Id="qa" Content="c1" envconfig="e" Region="eu" gives Properties { envconfig: e,
			// Region: eu }.
			var properties = element.Attributes
				.OfType<System.Xml.XmlAttribute>()
				.Where(attribute =>
				{
					return !IdAttributes.Contains(attribute.LocalName)
						&& !ContentAttributes.Contains(attribute.LocalName);
				})
				.Select(attribute => new { Key = attribute.LocalName, Value = attribute.Value })
				.ToDictionary(e => e.Key, e => e.Value);

			var instance = new BuildMapEnvironment(id)
			{
				Content = content,
				EnvironmentConfig = environmentConfiguration,
				StaticData = staticData,
				Properties = properties,
			};
			return instance;
		}

		public override void Write(ISerializationContext context, System.Xml.XmlElement element, BuildMapEnvironment instance)
		{
			element.SetAttribute(IdAttributes.First(), instance.Id);
			element.SetAttribute(ContentAttributes.First(), instance.Content);
			element.SetAttribute(EnvironmentConfigurationAttributes.First(), instance.EnvironmentConfig);
			element.SetAttribute(StaticDataAttributes.First(), instance.StaticData);

			// Properties are written after the named attributes, so a key equal to one of them
			// replaces its value. A key such as "envconfig" is written as its own attribute beside
			// "EnvConfig".
			foreach (var property in instance?.Properties)
			{
				element.SetAttribute(property.Key, property.Value);
			}
		}
	}
}
