/*
 * Describes one platform's entry in a build environment: the platform name, its directory and the
 * device names it supports; sealing turns the device list read-only.
 */
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Client
{
	public class BuildEnvironmentDeviceMapping : SealableObject
	{
		private string platform;
		private string directory;
		private IList<string> supportedDevices;

		public string Platform
		{
			get { return this.platform; }
			set { this.SetProperty(ref this.platform, value); }
		}

		public string Directory
		{
			get { return this.directory; }
			set { this.SetProperty(ref this.directory, value); }
		}

		public IList<string> SupportedDevices
		{
			get { return this.supportedDevices; }
			set { this.SetProperty(ref this.supportedDevices, value); }
		}
		
		protected override void OnSealed()
		{
			// Goes through the setter, and does so before base.OnSealed runs.
			SupportedDevices = SupportedDevices.ToReadOnlyList();
			
			base.OnSealed();
		}
	}
}
