/*
 * Holds client-side resource rows (display name, prefab and prefab directory) and, after loading,
 * builds a lookup from prefab to directory. PostProc must run before GetPathForAsset, because
 * GetPathForAsset reads the map that PostProc fills.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ResourceClientData : StaticDataObject
	{
		public ResourceClientData() { }

		[JsonProperty]
		[WorksheetField]
		public string FriendlyName { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID Prefab { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public string PrefabDirectory { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID OwnerIndicatorPrefab { get; private set; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class ResourcesClientDataTable : StaticDataObjectTable<ResourceClientData>
	{
		[JsonProperty]
		private Dictionary<DataID, string> PathsByPrefab { get; set; }


		public override void PostProc(ErrorCollector ec)
		{
			// The map is rebuilt from scratch on every PostProc, and Add throws if two rows share
			// the same Prefab.
			PathsByPrefab = new Dictionary<DataID, string>();

			foreach (var value in this.Values)
			{
				PathsByPrefab.Add(value.Prefab, value.PrefabDirectory);
			}
		}

		public string GetPathForAsset(DataID prefab)
		{
			try
			{
				return PathsByPrefab[prefab];
			}
			catch (Exception e)
			{
				// Any failure is rethrown as a NullReferenceException that names the prefab and
				// keeps the original as its inner exception. This covers a key that is missing and
				// a map that was never built.
				string message = string.Format("Error: Prefab not found: {0}", prefab);
				throw new System.NullReferenceException(message, e);
			}
		}
	}
}
