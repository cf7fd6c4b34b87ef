/*
 * Maps ClientBootstrapperOptions to and from the attributes of one XML element. Read starts from a
 * newly constructed options object and passes each current property value as the default to the
 * typed attribute readers. As a result, any attribute missing from the XML leaves the
 * constructor's default in place. Write emits every option, and the writer settings are adjusted
 * so that each attribute lands on its own line.
 */
using System;
using System.Linq;
using Turbine.IO;
using Turbine.Xml;


namespace Turbine.Client.Xml
{
	public class ClientBootstrapperOptionsXmlFormat : XmlObjectFormat<ClientBootstrapperOptions>
	{
		private const string UseBootstrapUrlAttribute = "UseBootstrapUrl";
		private const string BootstrapUrlAttribute = "BootstrapUrl";
		private const string BuildMapFilenameAttribute = "BuildMapFilename";
		/// <summary>
		/// Read accepts either name, while Write emits only "BuildEnvironmentFilename".
		/// </summary>
		private readonly string[] BuildEnvironmentFilenameAttributes = new[] { "BuildEnvironmentFilename", "EnvironmentFilename" };
		private const string EnvironmentNameOverrideAttribute = "EnvironmentNameOverride";
		private const string DefaultEnvironmentNameAttribute = "DefaultEnvironmentName";
		private const string VersionAttribute = "Version";
		private const string ServerUrlAttribute = "ServerUrl";
		private const string UseCacheAttribute = "UseCache";
		private const string ForceAssetBundleCacheFlushAttribute = "ForceAssetBundleCacheFlush";
		private const string CacheDirectoryAttribute = "CacheDirectory";
		private const string TempDirectoryAttribute = "TempDirectory";
		private const string ResourceUriAttribute = "ResourceUri";
		private const string StaticResourceUriAttribute = "StaticResourceUri";

		public override ClientBootstrapperOptions Read(ISerializationContext context, System.Xml.XmlElement element)
		{
			Guard.Argument.IsNotNull(context, nameof(context));
			Guard.Argument.IsNotNull(element, nameof(element));

			var instance = new ClientBootstrapperOptions();
			// Each reader is given the current value as its fallback, so the instance must be
			// created before these lines run.
			instance.UseBootstrapUrl = element.GetAttributeAsBool(UseBootstrapUrlAttribute, defaultValue: instance.UseBootstrapUrl);
			instance.BootstrapUrl = element.GetAttributeAsUri(BootstrapUrlAttribute, defaultValue: instance.BootstrapUrl);
			instance.BuildMapFilename = element.GetAttributeAsString(BuildMapFilenameAttribute, defaultValue: instance.BuildMapFilename);
			// This option uses the multi-name lookup instead of a typed reader. When that lookup
			// returns null, the constructor's default is kept.
			instance.BuildEnvironmentFilename = element.GetFirstAttributeWithValue(BuildEnvironmentFilenameAttributes) ?? instance.BuildEnvironmentFilename;
			instance.EnvironmentNameOverride = element.GetAttributeAsString(EnvironmentNameOverrideAttribute, defaultValue: instance.EnvironmentNameOverride);
			instance.DefaultEnvironmentName = element.GetAttributeAsString(DefaultEnvironmentNameAttribute, defaultValue: instance.DefaultEnvironmentName);
			instance.Version = element.GetAttributeAsString(VersionAttribute, defaultValue: instance.Version);
			instance.ServerUrl = element.GetAttributeAsString(ServerUrlAttribute, defaultValue: instance.ServerUrl);
			// UseCache is read as a nullable bool, so the options can hold "not set" as well as
			// true or false.
			instance.UseCache = element.GetAttributeAsNullableBool(UseCacheAttribute, defaultValue: instance.UseCache);
			instance.ForceAssetBundleCacheFlush = element.GetAttributeAsBool(ForceAssetBundleCacheFlushAttribute, defaultValue: instance.ForceAssetBundleCacheFlush);
			instance.CacheDirectory = element.GetAttributeAsString(CacheDirectoryAttribute, defaultValue: instance.CacheDirectory);
			instance.CacheDirectory = element.GetAttributeAsString(CacheDirectoryAttribute, defaultValue: instance.CacheDirectory);
			instance.TempDirectory = element.GetAttributeAsString(TempDirectoryAttribute, defaultValue: instance.TempDirectory);
			instance.ResourceUri = element.GetAttributeAsUri(ResourceUriAttribute, defaultValue: instance.ResourceUri);
			instance.StaticResourceUri = element.GetAttributeAsUri(StaticResourceUriAttribute, defaultValue: instance.StaticResourceUri);
			return instance;
		}

		/// <summary>
		/// Attributes are written in alphabetical order of their names rather than in the order
		/// Read uses. Attribute order has no meaning in XML, so both orders read back the same.
		/// </summary>
		public override void Write(ISerializationContext context, System.Xml.XmlElement element, ClientBootstrapperOptions instance)
		{
			// Uri values are converted with ToString(), and the null-conditional operator keeps a
			// null Uri from throwing here.
			element.SetAttribute(BootstrapUrlAttribute, instance.BootstrapUrl?.ToString());
			element.SetAttribute(BuildEnvironmentFilenameAttributes.First(), instance.BuildEnvironmentFilename);
			element.SetAttribute(BuildMapFilenameAttribute, instance.BuildMapFilename);
			element.SetAttribute(CacheDirectoryAttribute, instance.CacheDirectory);
			element.SetAttribute(DefaultEnvironmentNameAttribute, instance.DefaultEnvironmentName);
			element.SetAttribute(EnvironmentNameOverrideAttribute, instance.EnvironmentNameOverride);
			element.SetAttribute(ForceAssetBundleCacheFlushAttribute, instance.ForceAssetBundleCacheFlush);
			element.SetAttribute(ResourceUriAttribute, instance.ResourceUri?.ToString());
			element.SetAttribute(ServerUrlAttribute, instance.ServerUrl);
			element.SetAttribute(StaticResourceUriAttribute, instance.StaticResourceUri?.ToString());
			element.SetAttribute(TempDirectoryAttribute, instance.TempDirectory);
			element.SetAttribute(UseBootstrapUrlAttribute, instance.UseBootstrapUrl);
			// Nullable<bool>.ToString() gives "True" or "False", or an empty string when no value
			// is set, so an unset UseCache is written as UseCache="".
			element.SetAttribute(UseCacheAttribute, instance.UseCache.ToString());
			element.SetAttribute(VersionAttribute, instance.Version);
		}

		/// <summary>
		/// Starts from the base settings and only turns on NewLineOnAttributes. That setting places
		/// each attribute on its own line, but it takes effect only when Indent is enabled in those
		/// settings.
		/// </summary>
		protected override System.Xml.XmlWriterSettings GetXmlWriterSettings(ISerializationContext context)
		{
			var settings = base.GetXmlWriterSettings(context);

			settings.NewLineOnAttributes = true;

			return settings;
		}
	}
}
