/*
 * Locates input files under one folder by joining the root, a fixed path, the requested name and
 * an extension, and opens the file at once.
 */
using Newtonsoft.Json;
using System.IO;
using Turbine;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameShared.Map
{
    public class SingleFileInputLocator : IFileInputLocator
    {
        private string m_Path;
        private string m_Extension;
        private string m_RootFolder;

        public SingleFileInputLocator(string rootFolder, string filePath, string fileExtension)
        {
            m_RootFolder = rootFolder;
            m_Path = Path.Combine(m_RootFolder, filePath);
            m_Extension = fileExtension;
        }


        public IPromise<Stream> GetInputStream(ITaskScheduler scheduler, string filename)
        {
            string filePath = Path.Combine(m_Path, filename);
            // The extension is appended as given, so it needs its own dot: name 0_0 with .bin
            // gives 0_0.bin.
            filePath += m_Extension;

            var stream = File.OpenRead(filePath);
            return Promise<Stream>.FromValue(stream);
        }
    }
}
