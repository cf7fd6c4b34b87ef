/*
 * A static data record that names its main sheet, reads itself from a worksheet and verifies
 * itself.
 */
namespace GameShared {
    public interface IStaticDataObject
    {
        string MainSheet { get; }

        void Verify( ErrorCollector ec );

        void ReadFromExcelWorksheet( WorksheetReader reader, ErrorCollector ec );
    }
}
