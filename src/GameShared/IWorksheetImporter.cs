namespace GameShared {
    using System.Collections.Generic;

    public interface IWorksheetImporter
    {
        /// <summary>
        /// Errors go to the collector, though implementations may also throw.
        /// </summary>
        void ImportWorksheets( IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec );

        /// <summary>
        /// Verify this importer object is complete.
        /// </summary>
        void Verify( ErrorCollector ec );

        /// <summary>
        /// The IDs this importer defines.
        /// </summary>
        IEnumerable<DataID> GetIDs();
    }
}
