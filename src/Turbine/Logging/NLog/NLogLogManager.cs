using System.IO;
using System.Xml;
using global::NLog.Config;

namespace Turbine.Logging.NLog
{
    /// <summary>
    /// Hands out loggers that write through NLog's global <see cref="global::NLog.LogManager"/>,
    /// and loads NLog's configuration.
    /// </summary>
    public class NLogLogManager : ILogManager
    {
        public ILogger GetLogger(string name)
        {
            return new NLogLogger(global::NLog.LogManager.GetLogger(name ?? string.Empty));
        }

        /// <summary>
        /// Loads NLog's configuration from the XML file.
        /// </summary>
        public NLogLogManager WithXmlConfiguration(string fileName)
        {
            Guard.Argument.IsNotNullOrEmpty(fileName, nameof(fileName));

            global::NLog.LogManager.Configuration = new XmlLoggingConfiguration(fileName);
            return this;
        }

        /// <summary>
        /// Loads NLog's configuration from XML text; <paramref name="fileName"/> names where it came
        /// from, for relative includes and reloads.
        /// </summary>
        public NLogLogManager WithXmlConfiguration(string fileName, string xml)
        {
            Guard.Argument.IsNotNull(xml, nameof(xml));

            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                global::NLog.LogManager.Configuration = new XmlLoggingConfiguration(xmlReader, fileName);
            }

            return this;
        }
    }
}
