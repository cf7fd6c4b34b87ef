/*
 * Carries the error text for failed requirements, read from JSON.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class RequirementsFailed
	{

		[JsonProperty]
		public String Error{ get; set; }

		public RequirementsFailed()
		{
		}

	}


}
