/*
 * Describes a kind of metric: an id, a display name, the CLR type its values must have, optional
 * integer bounds and a rating flag.
 */
using System;

namespace Turbine.Devices
{
	public class MetricType
	{
		public string Id
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public Type Type
		{
			get;
			private set;
		}

		public int? MinValue
		{
			get;
			private set;
		}

		public int? MaxValue
		{
			get;
			private set;
		}

		public bool IsRating
		{
			get;
			private set;
		}

		public MetricType(string id, string name, Type type, int? minValue = null, int? maxValue = null, bool isRating = false)
		{
			Guard.Argument.IsNotNullOrEmpty(id, "id");
			Guard.Argument.IsNotNullOrEmpty(name, "name");
			Guard.Argument.IsNotNull(type, "type");
			this.Id = id;
			this.Name = name;
			this.Type = type;
			// The bounds are stored without checking them against each other, and Metric does not
			// apply them to values.
			this.MinValue = minValue;
			this.MaxValue = maxValue;
			this.IsRating = isRating;
		}
	}
}
