using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared.Map;

namespace GameClient.Map
{
    /// <summary>
    /// Knows how to find files on disk that are terrain chunks
    /// </summary>
    public class OnePerFileChunkLocator : IChunkInputLocator, IChunkOutputLocator
    {
        string m_basePath;
        string m_namePrefix;
        string m_fileExtension;

        /// <summary>
        /// Create a new OnePerFileChunkLocator
        /// </summary>
        /// <param name="basePath">The root directory to look for chunks in</param>
        /// <param name="namePrefix">The prefix before the X and Y values when constructing filenames</param>
        /// <param name="fileExtension">The file extension to assume chunks have</param>
        public OnePerFileChunkLocator(string basePath, string namePrefix, string fileExtension)
        {
            m_basePath = basePath;
            m_namePrefix = namePrefix;
            m_fileExtension = fileExtension;
        }

        /// <summary>
        /// Get the stream at the expected path for a given coordinate
        /// </summary>
        /// <param name="scheduler"></param>
        /// <param name="chunkX"></param>
        /// <param name="chunkY"></param>
        /// <returns></returns>
        public IPromise<Stream> GetInputStream(ITaskScheduler scheduler, int chunkX, int chunkY)
        {
            // The file is opened synchronously and the promise is already resolved; the scheduler
            // is not used, and a missing file throws here rather than rejecting the promise.
            return Promise<Stream>.FromValue(File.OpenRead(GetChunkFilePath(chunkX, chunkY)));
        }

        /// <summary>
        /// Get the stream to write to for a given coordinate
        /// </summary>
        /// <param name="chunkX"></param>
        /// <param name="chunkY"></param>
        /// <returns></returns>
        public Stream GetOutputStream(int chunkX, int chunkY)
        {
            // FileMode.Create replaces an existing chunk file, truncating it.
            return File.Open(GetChunkFilePath(chunkX, chunkY), FileMode.Create);
        }

        private string GetChunkFilePath(int chunkX, int chunkY)
        {
            return Path.Combine(m_basePath, GetChunkFilename(chunkX, chunkY));
        }

        private string GetChunkFilename(int chunkX, int chunkY)
        {
            // Example: prefix "chunk", x 3, y -2, extension ".bin" gives "chunk3--2.bin"; the
            // extension must include its own dot.
            return string.Format("{0}{1}-{2}{3}", m_namePrefix, chunkX, chunkY, m_fileExtension);
        }
    }
}
