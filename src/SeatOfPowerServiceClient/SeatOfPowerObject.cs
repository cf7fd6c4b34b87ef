using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared;
using GameShared.Map;
using Turbine;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;

namespace SeatOfPowerServiceClient
{
	/// <summary>
	/// SeatOfPowerObject contains metadata about SeatOfPower
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SeatOfPowerObject
	{
		/// <summary>
		/// Not read from JSON under opt-in serialization; SeatOfPowerCollectionResponse copies its
		/// shared metadata in after deserialization.
		/// </summary>
		public MetadataSet metadata;

		[JsonObject(MemberSerialization.OptIn)]
		public class OwnerInfo
		{
			[JsonProperty("player_id")]
			public Guid PlayerID { get; private set; }
			
			[JsonProperty("allegiance_id")]
			public Guid AllegianceID { get; private set; }
		};

		[JsonProperty("owner")]
		public OwnerInfo Owner { get; private set; }
		
		[JsonObject(MemberSerialization.OptIn)]
		public class BubbleInfo
		{
			[JsonProperty("allegiance_id")]
			public Guid AllegianceID { get; private set; }
			
			[JsonProperty("expires")]
			public DateTime ExpirationTime { get; private set; }

			[JsonProperty("cooldown_expires")]
			public DateTime CooldownExpiration { get; private set; }
		};

		[JsonProperty("bubble")]
		public BubbleInfo Bubble { get; private set; }

		[JsonObject(MemberSerialization.OptIn)]
		public class TitleInfo
		{
			[JsonProperty("player_id")]
			public Guid PlayerID { get; private set; }

			[JsonProperty("title_def")]
			public DataID titleDef { get; private set; }

			[JsonProperty("cooldown_expires")]
			public DateTime CooldownExpires { get; private set; }
		};

		[JsonProperty("Titles")]
		public List<TitleInfo> Titles { get; private set; }

		/// <summary>
		/// Not serialized; filled from the dictionary key of the containing collection response.
		/// </summary>
		public DataID ID { get; set; }
	}

	#region Request/Response Objects

	/// <summary>
	/// Used to get seats of power information about an entire map from the server.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SeatOfPowerCollectionResponse
	{
		/// <summary>
		/// Keys are numeric seat IDs; each is turned into a DataID on its value once
		/// deserialization ends.
		/// </summary>
		[JsonProperty("seats")]
		public Dictionary<long, SeatOfPowerObject> seatsOfPower = new Dictionary<long, SeatOfPowerObject>();

		[JsonProperty("metadata")]
		public MetadataSet metadata;

		/// <summary>
		/// Runs after the whole response is read, so both the seats and the top-level metadata are
		/// present.
		/// </summary>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			foreach (KeyValuePair<long, SeatOfPowerObject> seat in seatsOfPower)
			{
				seat.Value.ID = DataIDService.Current.GetDataIDByID(seat.Key);
				seat.Value.metadata = metadata;
			}
		}
	};

	/// <summary>
	/// Used to get seat of power information about a user-specified region of tiles on a map.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GetWorldMapInfoResponse : Turbine.ComponentModel.NotificationObject
	{
		/// <summary>
		/// Raw numeric IDs from the server; SeatsOfPower converts them to DataIDs lazily.
		/// </summary>
		[JsonProperty("seats")]
		private List<long> seatsOfPower = new List<long>();
		private List<DataID> seatsOfPowerIDs = new List<DataID>();

		public List<DataID> SeatsOfPower
		{
			get
			{
				// By populating seatsOfPowerId in the getter and only doing so if the sizes do
				// not match, we can avoid allocating unnecessary memory and setting properties
				// in most cases.
				if(seatsOfPower.Count != seatsOfPowerIDs.Count)
				{
					seatsOfPowerIDs = new List<DataID>(seatsOfPower.Count);
					for(int i = 0; i < seatsOfPower.Count; ++i)
					{
						seatsOfPowerIDs.Add(DataIDService.Current.GetDataIDByID(seatsOfPower[i]));
					}
				}
				return seatsOfPowerIDs;
			}
			set
			{
				// Replaces the converted list only; the raw seatsOfPower list stays as received.
				SetProperty(ref seatsOfPowerIDs, value);
			}
		}
	};
	#endregion
}
