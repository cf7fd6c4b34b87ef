/*
 * Deserializes map metadata JSON into a MetadataSet of per-owner PlayerMetadata keyed by Guid, and
 * defines the event arguments that report which owners changed. MetadataSetConverter passes the
 * whole token to IntializeFromJson. That method reads each entry under "owners", parses its key as
 * a Guid, and populates a PlayerMetadata from the entry's "namespaces" object. Writing is not
 * supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using GameShared.Player;

namespace GameShared.Map
{
	[JsonObject(MemberSerialization.OptIn)]
	[JsonConverter(typeof(MetadataSetConverter))]
	public class MetadataSet
	{
		private const string OwnersKey = "owners";
		private const string NamespacesKey = "namespaces";

		public void IntializeFromJson(JToken metadata, JsonSerializer serializer)
		{
			// An "owners" value with no children leaves Owners null rather than empty; the cache
			// treats null as empty.
			if (!metadata[OwnersKey].HasValues)
			{
				Owners = null;
				return;
			}
			var oownerData = JObject.Load(metadata[OwnersKey].CreateReader());
			Owners = new Dictionary<Guid, PlayerMetadata>();

			foreach (var owner in oownerData)
			{
				var parsedOwner = JObject.Load(owner.Value.CreateReader());
				var singleOwnerData = parsedOwner[NamespacesKey].CreateReader();
				var ownerMetadata = new PlayerMetadata();
				serializer.Populate(singleOwnerData, ownerMetadata);
				// new Guid throws on a key that is not a Guid, and Add throws if two keys produce
				// the same Guid.
				Owners.Add(new Guid(owner.Key), ownerMetadata);
			}
		}

		[JsonProperty(OwnersKey)]
		public Dictionary<Guid, PlayerMetadata> Owners { get; private set; }
	}

	public class MetadataSetConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(MetadataSet);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var metadata = JToken.Load(reader);
			var mapMeta = new MetadataSet();
			mapMeta.IntializeFromJson(metadata, serializer);
			return mapMeta;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}

	//
	// Metadata update change events.
	//
	public class MapMetadataUpdatedEventArgs : EventArgs
	{
		public HashSet<Guid> Added { get; private set; }
		public HashSet<Guid> Removed { get; private set; }
		public HashSet<Guid> Updated { get; private set; }

		public MapMetadataUpdatedEventArgs()
		{
			Added = new HashSet<Guid>();
			Removed = new HashSet<Guid>();
			Updated = new HashSet<Guid>();
		}

		/// <summary>
		/// Clear lets one instance be reused across updates, so handlers that keep these sets will
		/// see them change on the next update.
		/// </summary>
		public void Clear()
		{
			Added.Clear();
			Removed.Clear();
			Updated.Clear();
		}

		public void MarkAdded(Guid node)
		{
			Added.Add(node);
		}

		public void MarkRemoved(Guid node)
		{
			Removed.Add(node);
		}

		public void MarkUpdated(Guid node)
		{
			Updated.Add(node);
		}
	}
}
