using Turbine.Client;
using Turbine.Logging;

namespace Turbine.Platform.Android
{
	/// <summary>
	/// Unpacks the game's resource packs on Android, where the embedded pack lies inside the APK
	/// (a jar path) and the others are OBB files on external storage.
	/// </summary>
	public class AndroidClientResourcePackExtractor : DefaultResourcePackExtractor
	{
		public AndroidClientResourcePackExtractor(ILogManager logManager = null)
			: base(logManager)
		{
		}
	}
}
