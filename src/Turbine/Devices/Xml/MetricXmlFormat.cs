/*
 * Converts a Metric to and from one XML element with a Type and a Value attribute. Read resolves
 * the type identifier through a MetricTypeLookup taken from the context's services, then parses
 * the value text with that metric type's type converter. Write stores the type's Id and the
 * value's ToString text.
 */
using System;
using System.ComponentModel;
using System.Xml;

using Turbine;
using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Xml;

namespace Turbine.Devices.Xml
{
  public class MetricXmlFormat : XmlObjectFormat<Metric>
  {
    #region Member Constants

    private const string TypeAttribute = "Type";
    private const string ValueAttribute = "Value";

    #endregion

    #region Constructors

    public MetricXmlFormat(Action<IServiceCollection> configureServices = null) : base(configureServices) { }
    public MetricXmlFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices) { }

    #endregion

    #region Methods

    public override Metric Read(ISerializationContext context, XmlElement element)
    {
      Guard.Argument.IsNotNull(context, nameof(context));
      Guard.Argument.IsNotNull(element, nameof(element));

      // A missing Type attribute yields an empty string, which is still passed to the lookup.
      string typeId = element.GetAttribute(TypeAttribute);
      MetricType metricType = context.GetRequiredService<MetricTypeLookup>().GetMetricType(typeId);

      string valueStr = element.GetAttribute(ValueAttribute);
      // For an int metric type, Value="1500" is parsed by its converter into the boxed int 1500.
      object valueObj = TypeDescriptor.GetConverter(metricType.Type).ConvertFromString(valueStr);

      return new Metric(metricType, valueObj);
    }

    public override void Write(ISerializationContext context, XmlElement element, Metric instance)
    {
      Guard.Argument.IsNotNull(element, nameof(element));
      Guard.Argument.IsNotNull(instance, nameof(instance));

      element.SetAttribute(TypeAttribute, instance.Type.Id);
      element.SetAttribute(ValueAttribute, instance.Value.ToString());
    }

    #endregion
  }
}
