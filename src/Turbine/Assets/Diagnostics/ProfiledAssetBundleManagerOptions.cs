/*
 * Holds ProfiledAssetBundleManager settings; an empty LoggerName selects the logger for that type.
 */
using System;

namespace Turbine.Assets.Diagnostics
{
	public class ProfiledAssetBundleManagerOptions
	{
		public String LoggerName { get; set; }
		public String LogFormat { get; set; } = ProfiledAssetBundleManager.ReadableFormat;
		public String ResourceIdSeparator { get; set; } = ",";
    }
}
