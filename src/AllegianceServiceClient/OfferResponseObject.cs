/*
 * JSON model of an allegiance offer between a vassal and a liege. The two ids and the created time
 * are SetProperty-backed properties, while type, expires and status are plain fields. Both dates
 * are read with DateTimeConverter.
 */
using Turbine.ComponentModel;
using System;
using GameShared;
using Newtonsoft.Json;

namespace AllegianceServiceClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class OfferResponseObject : NotificationObject
	{
		/// <summary>
		/// The attribute sits on the private field, so Json.NET writes the field directly and
		/// bypasses the VassalId setter; LiegeId works the same way.
		/// </summary>
		[JsonProperty("vassal_id")]
		private Guid vassalId;
		public Guid VassalId
		{
			get { return vassalId; }
			set
			{
				SetProperty(ref vassalId, value, "VassalId");
			}
		}

		[JsonProperty("liege_id")]
		private Guid liegeId;
		public Guid LiegeId
		{
			get { return liegeId; }
			set
			{
				SetProperty(ref liegeId, value, "LiegeId");
			}
		}

		[JsonProperty("type")]
        public string type;

		private DateTime _created;
		[JsonProperty("created")]
		[JsonConverter(typeof(DateTimeConverter))]
		public DateTime created
		{
			get
			{
				return _created;
			}
			set
			{
				SetProperty(ref _created, value, "created");
			}
		}
		[JsonProperty("expires")]
		[JsonConverter(typeof(DateTimeConverter))]
        public DateTime expires;

        [JsonProperty("status")]
        public string status;

		/// <summary>
		/// Not serialized: each instance gets a fresh random Guid unless a caller overwrites it,
		/// and this setter skips SetProperty.
		/// </summary>
		private Guid offerId = Guid.NewGuid();
		public Guid OfferId
		{
			get
			{
				return offerId;
			}
			set
			{
				offerId = value;
			}
		}
	}
}
