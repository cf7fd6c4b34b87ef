/*
 * A static data table that is handed its loaded records as untyped objects to process.
 */
namespace GameShared {
    using System.Collections.Generic;

    public interface IMultiFileStaticDataTable : IStaticDataTable
    {
        void ProcessLoadedRecords( IEnumerable<object> records );
    }
}
