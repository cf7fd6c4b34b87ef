/*
 * Request body for chat posts; only the text is serialized, under the "message" key.
 */
using Newtonsoft.Json;

namespace ServiceClients
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	class ChatMessageObject
	{
		[JsonProperty("message")]
		public string Message { get; private set; }

		public ChatMessageObject(string msg)
		{
			Message = msg;
		}
	}
}
