/*
 * Groups a build map's versions and environments into one sealable object; on sealing, each list
 * that is set becomes read-only.
 */
using System.Collections.Generic;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Client
{
	public class BuildMap : SealableObject
	{
		private IList<BuildMapVersion> versions;
		private IList<BuildMapEnvironment> environments;

		public IList<BuildMapVersion> Versions
		{
			get { return this.versions; }
			set { this.SetProperty(ref this.versions, value); }
		}

		public IList<BuildMapEnvironment> Environments
		{
			get { return this.environments; }
			set { this.SetProperty(ref this.environments, value); }
		}

		protected override void OnSealed()
		{
			// With the null-conditional, an unset list stays null instead of being converted.
			Versions = Versions?.ToReadOnlyList();
			Environments = Environments?.ToReadOnlyList();

			base.OnSealed();
		}
	}
}
