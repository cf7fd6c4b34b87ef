namespace Turbine.Net
{
	/// <summary>
	/// A response served from a file (file: addresses).
	/// </summary>
	public interface IFileWebResponse : IWebResponse
	{
	}
}
