/*
 * Maps numeric property ids to values with an expiry time; Expires starts at DateTime.MinValue
 * until JSON supplies one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject( MemberSerialization.OptIn )]
	public class PropertyResponse
	{
		[JsonProperty( "properties" )]
		public Dictionary<long, double> Properties { get; set; }

		[JsonProperty( "expires" )]
		public DateTime Expires { get; set; }

		public PropertyResponse()
		{
			Expires = DateTime.MinValue;
		}
	}
}
