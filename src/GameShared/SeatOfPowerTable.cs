/*
 * Holds seat-of-power metadata and supplies the ID-string builder that SeatOfPowerProgressionTable
 * uses to name its progressions. After import, the table also hands itself to a translated-table
 * passthrough. Verify requires that each title is used by at most one seat slot.
 */
using GameShared.Map;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new Type[] { typeof(SeatOfPowerProgressionTable), typeof(SeatOfPowerPropertyModderTable), typeof(NodeToTypeTable) })]
	public class SeatOfPowerTable : StaticDataObjectTable<SeatOfPowerMetadata>, IAssetBundleManifestGenerator
    {
        public static string CreateDataIDStringForProgression(string sopName, string buffType, string buffProp)
        {
            // The parts are joined by plain concatenation, with no separator and a fixed suffix,
            // and the import code calls this to name each buff progression.
            string id = sopName + buffType + buffProp + "Progression";
            return id;
        }

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
		{
			base.ImportWorksheets(importManager, i_worksheets, ec);
			
			// The cast requires the concrete WorksheetImportManager. The passthrough instance is
			// not kept, so anything it does must happen in its constructor.
			SeatOfPowerTranslatedTablePassthrough passThrough = new SeatOfPowerTranslatedTablePassthrough(this, ((WorksheetImportManager)importManager).StaticDataDirectory);
		}

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // A single set holds owner titles and bestowable titles from all seats. A title that
            // is reused anywhere, as the owner of two seats, bestowable in two, or both, is
            // reported once for each extra use.
            HashSet<DataID> titleIDs = new HashSet<DataID>();
            foreach (KeyValuePair<long, SeatOfPowerMetadata> kvp in this.Objects)
            {
                SeatOfPowerMetadata seatOfPower = kvp.Value;
                if (!titleIDs.Add(seatOfPower.OwnerTitle))
                {
                    ec.Add("Duplicate title " + seatOfPower.OwnerTitle.Name + " found for seat " + seatOfPower.DID.Name);
                }
                foreach (DataID bestowableTitle in seatOfPower.BestowableTitles)
                {
                    if (!titleIDs.Add(bestowableTitle))
                    {
                        ec.Add("Duplicate title " + bestowableTitle.Name + " found for seat " + seatOfPower.DID.Name);
                    }
                }
            }
        }
    }
}
