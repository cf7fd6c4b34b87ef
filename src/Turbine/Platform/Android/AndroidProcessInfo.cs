using Turbine.Diagnostics;

namespace Turbine.Platform.Android
{
	/// <summary>
	/// Memory figures of the game's process on Android, read as for any process.
	/// </summary>
	public class AndroidProcessInfo : ProcessInfo
	{
	}
}
