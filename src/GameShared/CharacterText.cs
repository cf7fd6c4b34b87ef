/*
 * Static data row for one line of character dialogue, read from worksheet columns and serialized
 * to JSON. Verify requires a speaker that is set and present in the CharacterInfoTable.
 */
using System;
using Turbine.Resources;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CharacterText: StaticDataObject
	{
		[JsonProperty]
		[WorksheetField("Speaker")]
		public DataID Speaker { get; set; }

		[JsonProperty]
		[WorksheetField("Button Text")]
		public string ButtonText { get; set; }

		[JsonProperty]
		[WorksheetField("Main Text")]
		public string MainText { get; set; }

		[JsonProperty]
		[WorksheetField("Added Asset")]
		public string AddedAssetId { get; set; }


		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			if(Speaker.Equals(DataID.Invalid))
			{
				ec.Add("No speaker defined");
			}

			// An invalid speaker fails both checks, so it produces two errors. Only the lookup's
			// success matters here, not the row it returns.
			CharacterInfo info = null;
			var characterInfoTable = StaticDataProvider.Get<CharacterInfoTable>();
			if(!characterInfoTable.TryGet(Speaker, out info))
			{
				ec.Add(string.Format("{0} is not a valid entry in the character info table", Speaker.Name));
			}
		}
	}
}
