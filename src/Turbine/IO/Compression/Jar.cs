using System;
using System.IO;
using System.Text.RegularExpressions;
using Ionic.Zip;
using System.Linq;
using System.Collections.Generic;

namespace Turbine.IO.Compression
{
    /// <summary>
    /// Provides methods for opening .jar files for reading.
    /// </summary>
    public class Jar
    {
        /// <summary>
        /// Opens a .jar file for reading from a stream containing a .jar file.
        /// </summary>
        /// <param name="archiveStream">The stream containing a .jar file.</param>
        /// <param name="filePath">The path to a file within an archive.</param>
        /// <returns></returns>
        public static Stream Open(Stream archiveStream, string filePath)
        {
            // The ZipFile read here is handed straight to the entry lookup, and only the stream
            // from OpenReader is returned to the caller.
            return Open(ZipFile.Read(archiveStream), filePath);
        }

        /// <summary>
        /// Opens a .jar file for reading.
        /// </summary>
        /// <param name="filePath">The path to a .jar file with an embedded path.</param>
        /// <returns></returns>
        public static Stream Open(string filePath)
        {
            var splitPath = ParsePath(filePath);

            
            var match = fileRegex.Match(splitPath.JarPath);
            var jarPath = match.Success ? match.Groups[1].Value : splitPath.JarPath;


            var archive = ZipFile.Read(jarPath);
            try
            {
                return Open(archive, splitPath.EntryPath);
            }
            catch
            {
                archive.Dispose();
                throw;
            }
        }

        private static Stream Open(ZipFile archive, string filePath)
        {
            // Entry names are compared with exact, case-sensitive string equality. "!/a/B.class"
            // will not find "a/b.class", and a backslash after "!" never appears in the entry
            // part.
            var file = archive.Entries
              .Where(e => { return e.FileName.Equals(filePath); })
              .FirstOrDefault();

            // An entry that is absent surfaces as FileNotFoundException, while a malformed address
            // has already thrown ArgumentException in ParsePath.
            if (file is null)
            {
                throw new FileNotFoundException(string.Format("File '{0}' not found.", filePath));
            }
            return file.OpenReader();
        }

        /// <summary>
        /// Checks if a file exists within an archive.
        /// </summary>
        /// <param name="filePath">The file's path within the archive.</param>
        /// <returns></returns>
        public static bool Exists(string filePath)
        {
            // This throws ArgumentException for an address without "jar:...!/...", so it never
            // returns false for that case.
            var splitPath = ParsePath(filePath);

            var match = fileRegex.Match(splitPath.JarPath);
            var jarPath = match.Success ? match.Groups[1].Value : splitPath.JarPath;

            using (var archive = ZipFile.Read(jarPath))
            {
                return archive.Entries
                  .Where(e => { return e.FileName.Equals(splitPath.EntryPath); })
                  .Any();
            }
        }

        /// <summary>
        /// Checks if a file exists within an archive.
        /// </summary>
        /// <param name="archive">The archive.</param>
        /// <param name="filePath">The file's path within the archive.</param>
        /// <returns></returns>
        public static bool Exists(ZipFile archive, string filePath)
        {
            var splitPath = ParsePath(filePath);

            // The archive is already supplied, so the jar part only has to parse. The stripped
            // path is not used.
            var match = fileRegex.Match(splitPath.JarPath);
            var jarPath = match.Success ? match.Groups[1].Value : splitPath.JarPath;

            return archive.Entries
              .Where(e => { return e.FileName.Equals(splitPath.EntryPath); })
              .Any();
        }

        /// <summary>
        /// This matches against an index built by CreateCachedIndex, so the lookup costs one hash
        /// probe instead of a scan over the entries.
        /// </summary>
        public static bool Exists(HashSet<string> index, string filePath)
        {
            var splitPath = ParsePath(filePath);

            // This result is never read. Only the entry part is looked up, and any archive path in
            // the address is ignored.
            var match = fileRegex.Match(splitPath.JarPath);
            var jarPath = match.Success ? match.Groups[1].Value : splitPath.JarPath;

            return index.Contains(splitPath.EntryPath);
        }

        /// <summary>
        /// filePath is not read. The set holds every entry name of the archive as stored,
        /// duplicates collapsing into one.
        /// </summary>
        public static HashSet<string> CreateCachedIndex(ZipFile archive, string filePath)
        {
            var index = new HashSet<string>();
            foreach(var item in archive)
            {
                index.Add(item.FileName);
            }
            return index;
        }

        /// <summary>
        /// Opens an archive with the specified path.
        /// </summary>
        /// <param name="filePath">A path to a .jar file.</param>
        /// <returns></returns>
        public static ZipFile GetArchive(string filePath)
        {
            return GetArchive(ParsePath(filePath));
        }

        /// <summary>
        /// Opens an archive with the specified path.
        /// </summary>
        /// <param name="splitPath">A path to a .jar file with an embedded path.</param>
        /// <returns></returns>
        public static ZipFile GetArchive(JarPathInfo splitPath)
        {
            var match = fileRegex.Match(splitPath.JarPath);
            var jarPath = match.Success ? match.Groups[1].Value : splitPath.JarPath;

            return ZipFile.Read(jarPath);
        }


        /// <summary>
        /// Parses a jar URI.
        /// </summary>
        /// <param name="address">The jar URI.</param>
        /// <returns></returns>
        public static JarPathInfo ParseUri(Uri address)
        {
            // When parsing fails this returns Empty, with both parts null, rather than throwing as
            // ParsePath does.
            var info = JarPathInfo.Empty;
            TryParseUri(address, out info);
            return info;
        }

        /// <summary>
        /// Tries to parse a jar URI and returns a boolean indicating success or failure.
        /// </summary>
        /// <param name="address">The jar URI.</param>
        /// <param name="pathInfo">The output jar path info.</param>
        /// <returns></returns>
        public static bool TryParseUri(Uri address, out JarPathInfo pathInfo)
        {
            var path = address.AbsoluteUri;
            if (!IsSupportedPath(path))
            {
                pathInfo = JarPathInfo.Empty;
                return false;
            }

            if (fileSlashRegex.Match(path).Success)
            {
                // 'file:/' detected. Convert to 'file:///'
                path = fileSlashRegex.Replace(path, "file:///", 1);
            }
            else
            {
                // convert the first 'protocol:/' to 'protocol://'
                path = hostSlashRegex.Replace(path, "://", 1);
            }
            pathInfo = ParsePath(path);
            return true;
        }

        /// <summary>
        /// Parses a jar path with an embedded path.
        /// </summary>
        /// <param name="path">The jar path.</param>
        /// <returns></returns>
        public static JarPathInfo ParsePath(string path)
        {
            var pathInfo = JarPathInfo.Empty;
            if (!TryParsePath(path, out pathInfo))
            {
                throw new ArgumentException(string.Format("'{0}' is not a valid format for a .jar file", path));
            }
            return pathInfo;
        }

        /// <summary>
        /// Tries to parse a jar path with an embedded path and returns a boolean indicating success or failure.
        /// </summary>
        /// <param name="path">The jar path.</param>
        /// <param name="pathInfo">The output jar path info.</param>
        /// <returns></returns>
        public static bool TryParsePath(string path, out JarPathInfo pathInfo)
        {
            if (!IsSupportedPath(path))
            {
                pathInfo = JarPathInfo.Empty;
                return false;
            }

            // The match is known to succeed because IsSupportedPath ran the same regex. The greedy
            // first group splits at the last "!/", so "jar:a!/b!/c" gives jar "a!/b" and entry
            // "c".
            var m = pathRegex.Match(path);
            pathInfo = new JarPathInfo(m.Groups[1].Value, m.Groups[2].Value);
            return true;
        }

        private static readonly Regex fileRegex = new Regex("file:/+(.*)");
        private static readonly Regex fileSlashRegex = new Regex(@"file:[/\\]");
        private static readonly Regex hostSlashRegex = new Regex(@":[/\\]");
        /// <summary>
        /// Both groups need at least one character, so "jar:a.jar!/" with no entry is rejected.
        /// </summary>
        private static readonly Regex pathRegex = new Regex("^jar:(.+)![/\\\\](.+)");

        /// <summary>
        /// Returns a boolean indicating whether the provided path is a valid jar path.
        /// </summary>
        /// <param name="path">The jar path.</param>
        /// <returns></returns>
        public static bool IsSupportedPath(string path)
        {
            if (!pathRegex.Match(path).Success)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a boolean indicating whether the provided URI is a valid jar URI.
        /// </summary>
        /// <param name="address">The jar URI.</param>
        /// <returns></returns>
        public static bool IsSupportedPath(Uri address)
        {
            return IsSupportedPath(address.AbsoluteUri);
        }
    }

}
