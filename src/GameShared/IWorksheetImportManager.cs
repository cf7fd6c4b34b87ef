/*
 * Reports whether a spreadsheet path has a match, and imports worksheets using callbacks that open
 * a file for writing and its checked-in revision.
 */
namespace GameShared {
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IWorksheetImportManager
    {
        bool FindMatchForSpreadsheet( string fullSpreadsheetPath );

        void ImportWorksheets( Dictionary<string, string[,]> worksheets, Func<string, Stream> prepareFileForWriting, Func<string, Stream> getCheckedInRevision );
    }
}
