/*
 * Defines a reward that points at a treasure table by DataID, and verifies that the referenced
 * treasure table exists.
 */
using System;
using Newtonsoft.Json;
using System.Linq;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Reward : StaticDataObject
	{
		public Reward() { }

		[JsonProperty]
		[WorksheetField("Treasure Table")]
		public DataID TreasureTable { get; private set; }

		public override void Verify(ErrorCollector ec) 
		{
			base.Verify(ec);
			// The treasure table is looked up at verify time, so TreasureTableTable must already
			// be loaded.
			TreasureTableTable treasureTableTable = StaticDataProvider.Get<TreasureTableTable>();
			if (!treasureTableTable.Contains(this.TreasureTable))
			{
				ec.Add(string.Format("Treasure Table [{0}] not found.", this.TreasureTable.Name));
			}
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class RewardTable : StaticDataObjectTable<Reward> { }
}
