/*
 * The minimal static data table contract: report problems to an ErrorCollector.
 */
namespace GameShared {
    public interface IStaticDataTable
    {
        void Verify( ErrorCollector ec );
    }
}
