/*
 * A metric value checked against its MetricType's Type when it is constructed.
 */
using System;
using System.Reflection;

namespace Turbine.Devices
{
	public class Metric
	{
		public MetricType Type
		{
			get;
			private set;
		}

		public object Value
		{
			get;
			private set;
		}

		public Metric(MetricType type, object value)
		{
			Guard.Argument.IsNotNull(type, "type");

			// Value types reject null. A metric typed int cannot hold null, while one typed string
			// can.
			if (type.Type.GetTypeInfo().IsValueType && value == null)
			{
				throw new ArgumentException("Value cannot be null for non-nullable type.");
			}

			// Accepts values whose runtime type derives from or implements the declared Type; a
			// string fits an object metric, for example.
			if (value != null && !type.Type.IsAssignableFrom(value.GetType()))
			{
				throw new ArgumentException(string.Format("Metric value of type \"{0}\" cannot be assigned from \"{1}\".", type.Type, value.GetType()));
			}

			this.Type = type;
			this.Value = value;
		}
	}
}
