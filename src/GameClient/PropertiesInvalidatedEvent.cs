/*
 * Marks a "properties_invalidated" feed event that carries no payload fields; it exposes only
 * Type, which is the inherited EventType.
 */
using FeedServiceClient;
using Newtonsoft.Json;
using Turbine ;

namespace GameClient
{
		[FeedEventData("properties_invalidated")]
		[JsonObject(MemberSerialization.OptIn)]
		public class PropertiesInvalidatedEvent : FeedEventData
		{
				public PropertiesInvalidatedEvent(){
				}

				public string Type
				{
					get
					{
						return EventType;
					}
				}
		}
}
