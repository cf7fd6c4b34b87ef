/*
 * Describes a device by name, aspect ratio, optional pixel density, optional mapped configuration
 * name and a list of metrics, with value equality over those fields. Subclasses fill the protected
 * setters. Callers read Metrics only through a read-only wrapper.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Turbine.Devices
{
	public class DeviceConfiguration
	{
		/// <summary>
		/// The list behind Metrics. readOnlyMetrics caches a wrapper over it and is cleared
		/// whenever the list is replaced.
		/// </summary>
		private IList<Metric> metrics = new List<Metric>();
		private IList<Metric> readOnlyMetrics;

		public string Name
		{
			get;
			protected set;
		}

		public string OutputPath
		{
			get;
			protected set;
		}

		public string TargetOutputPath
		{
			// Falls back to Name when OutputPath is null.
			get { return this.OutputPath ?? this.Name; }
		}

		public AspectRatio AspectRatio
		{
			get;
			protected set;
		}

		public int? PixelDensity
		{
			get;
			protected set;
		}

		public string MappedDeviceConfiguration
		{
			get;
			protected set;
		}

		public IList<Metric> Metrics
		{
			get
			{
				// Builds the wrapper on first read. It reflects later changes to the underlying
				// list, because ReadOnlyCollection wraps rather than copies.
				if (readOnlyMetrics == null && metrics != null)
				{
					readOnlyMetrics = new ReadOnlyCollection<Metric>(metrics);
				}

				return readOnlyMetrics;
			}
			protected set
			{
				// Null becomes an empty list, so Metrics does not return null and Equals can call
				// SequenceEqual on it.
				this.metrics = value ?? new List<Metric>();
				this.readOnlyMetrics = null;
			}
		}

		protected DeviceConfiguration()
		{
		}

		/// <summary>
		/// OutputPath and MappedDeviceConfiguration stay null and Metrics stays empty. PixelDensity
		/// always gets a value here.
		/// </summary>
		public DeviceConfiguration(string name, AspectRatio aspectRatio, int pixelDensity)
		{
			this.Name = name;
			this.AspectRatio = aspectRatio;
			this.PixelDensity = pixelDensity;
		}

		public override bool Equals(object obj)
		{
			DeviceConfiguration deviceConfiguration = obj as DeviceConfiguration;

			// object.Equals makes two null aspect ratios equal. Metrics must match in the same
			// order, item by item, using Metric's Equals.
			return deviceConfiguration != null
				&& this.Name == deviceConfiguration.Name
				&& object.Equals(this.AspectRatio, deviceConfiguration.AspectRatio)
				&& this.PixelDensity == deviceConfiguration.PixelDensity
				&& this.MappedDeviceConfiguration == deviceConfiguration.MappedDeviceConfiguration
				&& this.Metrics.SequenceEqual(deviceConfiguration.Metrics);
		}

		public override int GetHashCode()
		{
			// Includes OutputPath, which Equals does not compare; Name and AspectRatio must be
			// non-null here. Metrics adds only its count, as Equals compares its contents.
			return ((((((((13 * 7) + this.Name.GetHashCode()) * 7)
				+ (this.OutputPath == null ? 0 : this.OutputPath.GetHashCode())) * 7)
				+ this.AspectRatio.GetHashCode()) * 7
				+ this.PixelDensity.GetHashCode()) * 7
				+ (this.MappedDeviceConfiguration == null ? 0 : this.MappedDeviceConfiguration.GetHashCode())) * 7
				+ this.Metrics.Count;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", this.Name, this.MappedDeviceConfiguration != null ? string.Format("({0})", this.MappedDeviceConfiguration) : "");
		}
	}
}
