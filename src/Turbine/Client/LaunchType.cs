namespace Turbine.Client
{
	/// <summary>
	/// Defines the different launch types.
	/// </summary>
	public enum LaunchType
	{
		/// <summary>
		/// A normal launch.
		/// </summary>
		Normal,

		/// <summary>
		/// The client has just been installed for the first time and we need to update assets.
		/// </summary>
		Install,

		/// <summary>
		/// The client has just been updated and we need to update assets.
		/// </summary>
		Update
	}
}
