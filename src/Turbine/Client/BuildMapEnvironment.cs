using System.Collections.Generic;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Client
{
	/// <summary>
	/// Describes one environment's endpoints and free-form properties; properties become read-only
	/// after sealing.
	/// </summary>
	public class BuildMapEnvironment : SealableObject
	{
		private IDictionary<string, string> properties = new Dictionary<string, string>();
		private string content;
		private string environmentConfig;
		private string staticData;

		/// <summary>
		/// Gets the environment ID.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Gets or sets an identifier for content that this environment loads.
		/// </summary>
		public string Content
		{
			get { return this.content; }
			set { this.SetProperty(ref this.content, value); }
		}

		/// <summary>
		/// Gets or sets an identifier for environment configuration that this environment loads.
		/// </summary>
		public string EnvironmentConfig
		{
			get { return this.environmentConfig; }
			set { this.SetProperty(ref this.environmentConfig, value); }
		}

		/// <summary>
		/// Gets or sets an identifier for static data that this environment loads.
		/// </summary>
		public string StaticData
		{
			get { return this.staticData; }
			set { this.SetProperty(ref this.staticData, value); }
		}

		/// <summary>
		/// Gets or sets a map of arbitrary properties.
		/// </summary>
		public IDictionary<string, string> Properties
		{
			get { return this.properties; }
			set { this.SetProperty(ref this.properties, value); }
		}

		public BuildMapEnvironment(string id)
		{
			Guard.Argument.IsNotNullOrEmpty(id, nameof(id));

			Id = id;
		}

		protected override void OnSealed()
		{
			// The field is assigned directly after base sealing, so the replacement does not go
			// through the setter once the object is sealed.
			base.OnSealed();

			this.properties = this.properties?.ToReadOnlyDictionary();
		}

		public bool GetPropertyAsBool(string propertyName, bool defaultValue)
		{
			string value;
			if (!Properties.TryGetValue(propertyName, out value))
			{
				return defaultValue;
			}

			// A present but unparsable value throws rather than falling back to the default; only
			// a missing key yields the default.
			var returnValue = defaultValue;
			if (!bool.TryParse(value, out returnValue))
			{
				throw new System.FormatException($"Failed to parse property \"{propertyName}\" with value \"{value}\" as a boolean.");
			}

			return returnValue;
		}

		/// <summary>
		/// Replaces every host-name placeholder in all three endpoints and in each property value;
		/// any of these being null throws.
		/// </summary>
		public void RewriteEndpoints(string hostName)
		{
			Content = Content.Replace("{{.HOST_MACHINE_NAME}}", hostName);
			EnvironmentConfig = EnvironmentConfig.Replace("{{.HOST_MACHINE_NAME}}", hostName);
			StaticData = StaticData.Replace("{{.HOST_MACHINE_NAME}}", hostName);

			//HACK: I didn't want to wet my toes with modifying the collection during enumeration, so I just recreated it.
			var newDictionary = new Dictionary<string, string>();
			foreach (var pair in Properties)
			{
				var value = pair.Value.Replace("{{.HOST_MACHINE_NAME}}", hostName);
				newDictionary.Add(pair.Key, value);
			}

			// Clearing mutates the old dictionary, so anyone holding a reference to it sees it
			// emptied; after sealing the read-only copy would reject this.
			Properties.Clear();
			Properties = newDictionary;
		}
	}
}
