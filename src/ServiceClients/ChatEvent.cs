/*
 * Feed event payload for chat, registered under the "chat" feed event name. Opt-in serialization
 * means only the attributed properties are read, and the message and metadata go through custom
 * converters.
 */
using System;
using System.Collections.Generic;
using FeedServiceClient;
using GameShared.Map;
using Newtonsoft.Json;
using ServiceClients;

namespace ServiceClients
{ 
	[FeedEventData("chat")]
	[JsonObject( MemberSerialization.OptIn )]
	public class ChatEvent : FeedEventData
	{
		[JsonProperty("sender")]
		public System.Guid Sender { get; set; }

		[JsonProperty("lang")]
		public string Language { get; set; }

		[JsonProperty("message")]
		[JsonConverter(typeof(ChatMessageConverter))]
		//format is {"languid": {"clean": "the message"}}
		public Dictionary<string, string> TranslatedMessages { get; set; }

		[JsonProperty("metadata")]
		[JsonConverter(typeof(MetadataSetConverter))]
		public MetadataSet Metadata { get; set; }
	}
}
