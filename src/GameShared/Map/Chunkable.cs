/*
 * Interfaces for chunked maps and their files. IChunkable gives the grid size in chunks, each
 * chunk's size and a promise for the chunk at a coordinate. The locators open streams by file name
 * or by chunk X and Y. Input arrives through a promise on a scheduler, while output streams are
 * returned directly.
 */
namespace GameShared.Map
{
    public interface IChunkable<T>
    {
        int GetNumChunksWide();
        int GetNumChunksTall();
        MapCoord GetChunkSize();

        Turbine.Threading.Deferrable.IPromise<T> GetChunkAt( MapCoord i_coord );
    }

    public interface IFileInputLocator
    {
        Turbine.Threading.Deferrable.IPromise<System.IO.Stream> GetInputStream( Turbine.Threading.Tasks.ITaskScheduler scheduler, string filename );
    }

    public interface IFileOutputLocator
    {
        System.IO.Stream GetOutputStream( string filename );

        string GetFilePath( string filename );
    }

    public interface IChunkInputLocator
    {
        Turbine.Threading.Deferrable.IPromise<System.IO.Stream> GetInputStream( Turbine.Threading.Tasks.ITaskScheduler scheduler, int chunkX, int chunkY );
    }

    public interface IChunkOutputLocator
    {
        System.IO.Stream GetOutputStream( int chunkX, int chunkY );
    }
}
