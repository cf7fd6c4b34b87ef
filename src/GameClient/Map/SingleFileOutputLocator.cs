/*
 * Maps a file name to a path in one fixed directory, with a fixed suffix added, and opens that
 * path for writing.
 */
using System.IO;
using GameShared.Map;


namespace GameClient.Map
{
    public class SingleFileOutputLocator : IFileOutputLocator
    {
        private string m_filePath;
        private string m_addedFileExtension;

        public SingleFileOutputLocator(string filePath, string addedFileExtension)
        {
            m_filePath = filePath;
            m_addedFileExtension = addedFileExtension;
        }

        public string GetFilePath(string filename)
        {
            // The suffix is appended as written, so it must include its own dot; "chunk" with
            // ".bytes" becomes "<dir>/chunk.bytes".
            return Path.Combine(m_filePath, filename + m_addedFileExtension);
        }

        public Stream GetOutputStream(string filename)
        {
            // FileMode.Create truncates an existing file.
            return File.Open(GetFilePath(filename), FileMode.Create);
        }
    }    
}
