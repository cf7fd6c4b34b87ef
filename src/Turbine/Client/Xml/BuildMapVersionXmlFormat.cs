/*
 * Reads and writes a BuildMapVersion as attributes of a single Version element. Read accepts
 * several spellings per attribute and supplies defaults for the enabled state and the flags. Write
 * emits one fixed name per value: the first entry of each list.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class BuildMapVersionXmlFormat : XmlObjectFormat<BuildMapVersion>
	{
		private const string VersionElement = "Version";
		private readonly string[] IdAttributes = new[] { "Id", "id" };
		private readonly string[] EnvironmentAttributes = new[] { "Environment", "Env", "env" };
		private readonly string[] ContentIdAttributes = new[] { "ContentId", "content-id" };
		private readonly string[] DescriptionAttributes = new[] { "Description", "note" };
		private readonly string[] EnabledAttributes = new[] { "Enabled", "enabled", "IsEnabled", "isenabled" };
		private readonly string[] FlagsAttributes = new[] { "Flags", "flags" };


		public BuildMapVersionXmlFormat(Action<DependencyInjection.IServiceCollection> configureServices = null) : base(configureServices)
		{
		}

		public BuildMapVersionXmlFormat(Action<DependencyInjection.IServiceCollection> configureReaderServices, Action<DependencyInjection.IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices)
		{
		}

		public override string GetPreferredElementName(object instance) => VersionElement;

		public override BuildMapVersion Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			var id = element.GetFirstAttributeWithValue(IdAttributes);
			var env = element.GetFirstAttributeWithValue(EnvironmentAttributes);
			var contentId = element.GetFirstAttributeWithValue(ContentIdAttributes);
			var desc = element.GetFirstAttributeWithValue(DescriptionAttributes);
			var enabledText = element.GetFirstAttributeWithValue(EnabledAttributes);
			// A missing or empty value means enabled. Otherwise bool.Parse decides: "false" in any
			// case disables the version, and text that is neither true nor false, such as "yes",
			// throws FormatException.
			var enabled = string.IsNullOrEmpty(enabledText) || bool.Parse(enabledText);
			var flagsText = element.GetFirstAttributeWithValue(FlagsAttributes);
			// Missing or empty flags give None. Enum.Parse accepts a member name, a
			// comma-separated list of names, or a number, and it throws ArgumentException for an
			// unknown name.
			var flags = string.IsNullOrEmpty(flagsText) ? BuildMapVersionFlags.None : (BuildMapVersionFlags)Enum.Parse(typeof(BuildMapVersionFlags), flagsText);

			// The arguments go to the constructor by position, so their order must match its
			// parameter list.
			return new BuildMapVersion(id, env, contentId, desc, enabled, flags);
		}

		public override void Write(ISerializationContext context, System.Xml.XmlElement element, BuildMapVersion instance)
		{
			element.SetAttribute(IdAttributes.First(), instance.Id);
			element.SetAttribute(EnvironmentAttributes.First(), instance.Environment);
			element.SetAttribute(ContentIdAttributes.First(), instance.ContentId);
			element.SetAttribute(DescriptionAttributes.First(), instance.Description);
			element.SetAttribute(EnabledAttributes.First(), instance.IsEnabled);
			// Flags.ToString() produces text that Enum.Parse in Read accepts, so the flags
			// round-trip.
			element.SetAttribute(FlagsAttributes.First(), instance.Flags.ToString());
		}
	}
}
