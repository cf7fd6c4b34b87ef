/*
 * Wraps the target device configuration that asset variant filters match against. Two
 * configurations are equal when their devices are equal under object.Equals, and the hash comes
 * from the device.
 */
using Turbine.Devices;

namespace Turbine.Assets
{
    public class Configuration
    {
        public DeviceConfiguration TargetDevice { get; private set; }

        public Configuration(DeviceConfiguration deviceConfiguration)
        {
            Guard.Argument.IsNotNull(deviceConfiguration, "deviceConfiguration");

            TargetDevice = deviceConfiguration;
        }

        public override bool Equals(object obj)
        {
            Configuration other = obj as Configuration;
            return other != null && object.Equals(TargetDevice, other.TargetDevice);
        }

        public override int GetHashCode()
        {
            return TargetDevice.GetHashCode();
        }

        public override string ToString()
        {
            // The null-conditional guards against a null device, though the constructor never
            // accepts one.
            return string.Format("Configuration (Target Device: {0})", TargetDevice?.Name);
        }
    }
}
