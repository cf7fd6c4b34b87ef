/*
 * Pairs a building data ID with an optional slot number and compares entries by value: two entries
 * are equal only when both the building and the slot match, and two null slots count as equal.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingEntry
	{
		[JsonProperty]
		public DataID Building { get; set; }
		
		[JsonProperty]
		public int? Slot { get; set; }
		
		public BuildingEntry(
			DataID building,
			int? slot = null)
		{
			Building = building;
			Slot = slot;
		}

		public override string ToString()
		{
			return string.Format("{0} : {1}", Building.Name, Slot);
		}

		public override bool Equals(object i_obj)
		{
			if (i_obj == null)
			{
			    return false;
			}
			if (!(i_obj is BuildingEntry))
			{
			    return false;
			}
			BuildingEntry entry = (BuildingEntry)i_obj;
			return Building.Equals(entry.Building) && Slot == entry.Slot;
		}

		public override int GetHashCode()
		{
			// A null Slot hashes to 0.
			return Building.GetHashCode() ^ Slot.GetHashCode();
		}
	}
}
