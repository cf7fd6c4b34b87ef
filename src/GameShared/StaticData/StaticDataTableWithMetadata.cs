/*
 * Base for static data tables that also carry table-level values of their own. On import, it first
 * fills this object's WorksheetField members through a reader created for SelfType over the same
 * worksheets. Only then does it run the base table import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameShared.StaticData;
using Newtonsoft.Json;

namespace GameShared.StaticData
{
    public abstract class StaticDataTableWithMetadata<SelfType, T> : StaticDataObjectTable<T>, IStaticDataObject
        where SelfType : IStaticDataObject, new()
        where T : StaticDataObject, new()
    {
        public abstract string MainSheet { get; }

        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            WorksheetReader r = WorksheetReader.Create<SelfType>(i_worksheets);
            try
            {
                ReadFromExcelWorksheet(r, ec);
            }
            catch(Exception e)
            {
                // Wraps any read failure with the reader's row and last-read column, and keeps the
                // original exception as the inner exception.
                throw new Exception( String.Format("Error reading worksheet at row: {0}, last read column: {1} - " +
                    "inner exception: {2}", r.CurrentRow + 2, r.LastReadColumn, e.Message), e );
            }

            base.ImportWorksheets(importManager, i_worksheets, ec);
        }

        public void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Moves the reader forward once, then fills every WorksheetField member of this table
            // from where the reader stands.
            reader.Advance();
            WorksheetUtils.Populate(reader, this);
        }
    }
}
