namespace Turbine.Mgp
{
	/// <summary>
	/// Optional: changes a service endpoint read from the environment before it goes into the
	/// service locator (RemoteInterfaceService logs each change).
	/// </summary>
	public interface IMgpServiceEndpointRewriter
	{
		string RewriteEndpoint(string endpoint);
	}
}
