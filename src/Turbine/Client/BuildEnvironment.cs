/*
 * Holds a build environment's directory and its per-platform device mappings, with every change
 * going through SealableObject's SetProperty; sealing turns the mappings list read-only.
 */
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Client
{
	public class BuildEnvironment : SealableObject
	{
		private string directory;
		private IList<BuildEnvironmentDeviceMapping> deviceMappings;

		public string Directory
		{
			get { return this.directory; }
			set { this.SetProperty(ref this.directory, value); }
		}

		public IList<BuildEnvironmentDeviceMapping> DeviceMappings
		{
			get { return this.deviceMappings; }
			set { this.SetProperty(ref this.deviceMappings, value); }
		}

		protected override void OnSealed()
		{
			// Runs before base.OnSealed, and writes the field directly rather than through the
			// setter.
			this.deviceMappings = this.deviceMappings.ToReadOnlyList();

			base.OnSealed();
		}
	}
}
