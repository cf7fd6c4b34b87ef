using System;

namespace GameClient
{
	/// <summary>
	/// The game's reading of the version flags the build map gives a client version
	/// (<see cref="Turbine.Client.BuildMapVersionFlags"/>, same bits): MustUpdate is bit 0, set on a
	/// version the server marks out of date.
	/// </summary>
	[Flags]
	public enum ServerGameVersionFlags
	{
		None = 0,
		MustUpdate = 1 << 0,
	}
}
