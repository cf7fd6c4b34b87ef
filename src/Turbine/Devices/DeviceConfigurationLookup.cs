/*
 * Wraps a name-to-configuration dictionary. GetDeviceConfiguration throws KeyNotFoundException for
 * an unknown name, while TryGetDeviceConfiguration returns false. The dictionary is held by
 * reference, so later changes to it show through.
 */
using System.Collections.Generic;

namespace Turbine.Devices
{
	public class DeviceConfigurationLookup
	{
		private IDictionary<string, DeviceConfiguration> Lookup
		{
			get;
			set;
		}

		public DeviceConfigurationLookup(IDictionary<string, DeviceConfiguration> lookup)
		{
			Guard.Argument.IsNotNull(lookup, "lookup");

			this.Lookup = lookup;
		}

		public DeviceConfiguration GetDeviceConfiguration(string name)
		{
			return this.Lookup[name];
		}

		public bool TryGetDeviceConfiguration(string name, out DeviceConfiguration deviceConfiguration)
		{
			return this.Lookup.TryGetValue(name, out deviceConfiguration);
		}
	}
}
