/*
 * Builds one tile selector per biome from worksheet rows, keyed by each selector's Biome. It then
 * checks each selector and confirms that every value of the Biome enum has an entry.
 */
using System;
using System.Collections.Generic;
using GameShared.MapGeneration;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class TileSelectorTable : IWorksheetImporter, ISimpleStaticDataTable
	{
		[JsonProperty]
		public IDictionary<Biome, TileSelectorInfo> Selectors;
		
		public TileSelectorTable()
		{
			Selectors = new Dictionary<Biome, TileSelectorInfo>();
		}

		#region IWorksheetImporter implementation
		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			var reader = WorksheetReader.Create<TileSelectorInfo>(worksheets);
			while (reader.Advance())
			{
				// A row that fails to read, or whose biome is already present so Dictionary.Add
				// throws, is reported with the reader's current row and skipped, and import
				// continues.
				try
				{
					var tileSelector = new TileSelectorInfo();
					tileSelector.ReadFromExcelWorksheet(reader, ec);
					Selectors.Add(tileSelector.Biome, tileSelector);
				}
				catch (Exception e)
				{
					ec.Add(string.Format("Invalid data: [{0}] near line {1}", e.Message, reader.CurrentRow));
				}
			}
		}

		public void Verify(ErrorCollector ec)
		{
			foreach(KeyValuePair<Biome,TileSelectorInfo> pair in Selectors)
			{
				var selector = pair.Value;
				selector.Verify(ec.Call(string.Format("Verify {0}", selector.DID.Name)));
			}


			// Enum.GetValues returns a Biome array, which the cast exposes as a read-only list.
			IReadOnlyList<Biome> biomes = Enum.GetValues(typeof(Biome)) as IReadOnlyList<Biome>;
			foreach(Biome biome in biomes)
			{
				if (!Selectors.ContainsKey(biome))
				{
					ec.Add(string.Format("Missing an entry: must specify a selector for biome '{0}'", biome));
				}
			}
		}
		#endregion

		#region IStaticDataTable implementation
		public IEnumerable<DataID> GetIDs()
		{
			IList<DataID> ids = new List<DataID>();
			foreach(KeyValuePair<Biome,TileSelectorInfo> pair in Selectors)
			{
				// IDs are made from the biome names, not from the selectors' own DIDs.
				ids.Add(new DataID(pair.Key.ToString()));
			}
			return ids;
		}
		#endregion

	}
}
