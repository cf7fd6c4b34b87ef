using System.Xml;
using Turbine.ComponentModel;

namespace Turbine.Resources.Xml
{
	/// <summary>
	/// Represents resource database XML formatting options.
	/// </summary>
	public class ResourceDatabaseXmlFormatOptions : ResourceDatabaseFormatOptions
	{
		/// <summary>
		/// Gets or sets the XML writer settings.
		/// </summary>
		public XmlWriterSettings XmlWriterSettings
		{
			get { return this.xmlWriterSettings; }
			// Assigning through SetProperty lets the base options type handle the change rather
			// than storing the field directly.
			set { this.SetProperty(ref this.xmlWriterSettings, value); }
		}

		/// <summary>
		/// The XML writer settings.
		/// </summary>
		private XmlWriterSettings xmlWriterSettings;
	}
}
