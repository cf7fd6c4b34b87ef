/*
 * Builds offer brackets from the offer bracket sheet by grouping consecutive rows by row name.
 * Each row is read as an OfferBracketRow and zero-weight rows are dropped. The remaining rows are
 * verified and passed to the current bracket's AddRow, which groups them into slots.
 * ImportWorksheets goes straight to this reader, and Verify runs each bracket's checks under a
 * labelled sub-collector.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OfferBracketTable : StaticDataObjectTable<OfferBracket>
    {
        public void ReadFromExcelWorksheet(Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            var worksheet = WorksheetReader.Create<OfferBracketRow>(i_worksheets);

            OfferBracket offerBracket = null;

            while (worksheet.Advance())
            {
                var dataId = DataID.GetOrCreate(worksheet.GetCurrentRowName());
                // A new bracket opens whenever the row name differs from the previous row's, so
                // each bracket's rows must be contiguous in the sheet.
                if ((offerBracket == null) || (offerBracket.DID != dataId))
                {
                    // Start of new list
                    offerBracket = new OfferBracket();
                    offerBracket.DID = dataId;
                    try
                    {
                        // If Add throws, for example for a name already stored from an earlier
                        // block, the error is recorded with a sheet line number and reading
                        // continues.
                        Objects.Add(dataId.ID, offerBracket);
                    }
                    catch (Exception e)
                    {
                        ec.Add(string.Format("Line: {0}: error adding offer bracket {1}: {2}", worksheet.CurrentRow + 2, dataId.Name, e.Message));
                    }
                }

                var row = new OfferBracketRow();
                row.ReadFromExcelWorksheet(worksheet, ec.Call(string.Format("Read {0}", dataId.Name)));

                // The bracket is created before this check, so a name whose rows all have weight 0
                // yields a bracket with no slots.
                if (row.SkipRow())
                {
                    continue;
                }

                // Row errors are recorded, but the row is still added to the bracket.
                row.Verify(ec.Call(string.Format("Verify Row {0} (Tier: {1})", dataId.Name, row.Tier)));
                offerBracket.AddRow(row, ec);
            }
        }

        #region Importer Overrides

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            ReadFromExcelWorksheet(i_worksheets, ec);
        }

        public override void Verify(ErrorCollector ec)
        {
            foreach (var pair in Objects)
            {
                var offerBracket = pair.Value;
                offerBracket.Verify(ec.Call(string.Format("Verify offer bracket {0}", offerBracket.DID.Name)));
            }
        }

        #endregion
    }
}
