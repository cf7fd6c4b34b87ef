/*
 * Wraps the inventory response sent at login, read from the inventory_response JSON field.
 */
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class LoginDataResponse
	{
		[JsonProperty( "inventory_response" )]
		public InventoryResponse InventoryResult { get; set; }

		public LoginDataResponse()
		{
		}
	}
}
