/*
 * Looks up metric types by key in a supplied dictionary. GetMetricType throws KeyNotFoundException
 * on a missing key, and TryGetMetricType returns false instead.
 */
using System.Collections.Generic;

namespace Turbine.Devices
{
	public class MetricTypeLookup
	{
		private IDictionary<string, MetricType> Lookup
		{
			get;
			set;
		}

		public MetricTypeLookup(IDictionary<string, MetricType> lookup)
		{
			Guard.Argument.IsNotNull(lookup, "lookup");

			this.Lookup = lookup;
		}

		public MetricType GetMetricType(string name)
		{
			return this.Lookup[name];
		}

		public bool TryGetMetricType(string name, out MetricType metricType)
		{
			return this.Lookup.TryGetValue(name, out metricType);
		}
	}
}
