using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Mgp.Accounts;
using Turbine.Net.WebSockets;
using Turbine.WebUtils;
using GameShared.Map;
using GameShared;
using Turbine;
using Turbine.Json;

namespace FeedServiceClient
{
	/// <summary>
	/// Response handler for command.
	/// </summary>
	public delegate IPromise CommandResponseHandler(CommandResponse response);

	/// <summary>
	/// Refines status codes that can be returned by the server.
	/// </summary>
	public enum FeedStatus
	{
		Success = 0,
		ClientSentInvalidID = 1,
		UnexpectedWebSocketError = 2,
		UnexpectedServerError = 3
	};

	/// <summary>
	/// Refines status codes that can be returned by the server in a command response message.
	/// </summary>
	public enum FeedCommandStatus
	{
		Success = 0,
		InvalidCommandError = 1,
		UnknownError = 2
	};
}
