/*
 * Unpacks a zip resource pack, which may sit inside the application jar or on disk, into the base
 * and cache directories. The resource database entry is written to the base directory with a
 * "Cached" prefix, and entries under the "Resources" folder go to the cache directory when one is
 * given. All other entries are ignored. Targets that resolve outside their directory are skipped
 * by IsWithinDirectory. Resources that already exist in the cache are kept. A timed section logs a
 * summary at the end, and any failure is logged instead of thrown.
 */
namespace Turbine.Client
{
    using System;
    using System.IO;
    using Ionic.Zip;
    using Turbine.Diagnostics;
    using Turbine.IO;
    using Turbine.IO.Compression;
    using Turbine.Logging;

    public class DefaultResourcePackExtractor : IResourcePackExtractor
    {
        private ILogger Logger
        {
            get;
        }

        public DefaultResourcePackExtractor(ILogManager logManager = null)
        {
            // The logger is named after the runtime type, so subclasses log under their own name.
            Logger = logManager.EnsureInstance().GetLogger(GetType());
        }

        public void ExtractResourcePack(string embeddedResourcePack, string baseDirectory, string cacheDirectory, string resourceDatabaseFileName)
        {
            // Jar.IsSupportedPath decides whether the pack is read through Jar or from the file
            // system, and the same choice is used for the existence check and for opening.
            var isEmbedded = Jar.IsSupportedPath(embeddedResourcePack);
            var exists = isEmbedded ? Jar.Exists(embeddedResourcePack) : File.Exists(embeddedResourcePack);
            if (!exists)
            {
                // A missing pack only produces a warning, and nothing is extracted.
                Logger.Warn("Failed to extract resource pack \"{0}\". Resource pack does not exist.", embeddedResourcePack);
                return;
            }

            Logger.Info("Extracting resource pack \"{0}\".", embeddedResourcePack);

            // Both values are updated inside the loop and read by the summary callback, for
            // example "Extracted resource database and 3 resource... in ...".
            bool extractedResourceDatabase = false;
            int resourcesExtracted = 0;
            using (new TimedSection(ts =>
            {
                var resourceDatabaseString = extractedResourceDatabase ? "resource database and " : string.Empty;
                Logger.Info("Extracted {0}{1} resource{2} in {3}.",
                    resourceDatabaseString,
                    resourcesExtracted,
                    resourcesExtracted.Pluralize(),
                    ts);
            }))
            {
                try
                {
                    // With no cache directory, only the resource database entry can be extracted.
                    var cacheResourceDirectory = cacheDirectory != null ? PathUtils.Combine(baseDirectory, cacheDirectory) : null;
                    // "Resources" plus a separator is 10 characters, the same length that
                    // Substring(10) strips from a resource entry's name.
                    var targetSourcePath = string.Format("Resources{0}", Path.DirectorySeparatorChar);

                    //Open up the resource pack zip file.
                    using (var resourcePackStream = isEmbedded ? Jar.Open(embeddedResourcePack) : File.OpenRead(embeddedResourcePack))
                    {
                        //Hack to work around Unity's bad access upon reading from a stream opened with Jar.Open (more specifically, accessing the file length). 
                        Stream resourcePackSeekableStream = resourcePackStream;
                        // The whole embedded stream is copied into memory so the zip reader gets a
                        // stream whose length and seeking work. It is read until it ends, without
                        // asking for its length.
                        if (isEmbedded)
                        {
                            var memoryStream = new MemoryStream();
                            byte[] buffer = new byte[4096];
                            int read;
                            // The loop ends when Read returns 0, so the stream's length is never
                            // needed.
                            while ((read = resourcePackStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memoryStream.Write(buffer, 0, read);
                            }

                            // The position is moved back to the start so the zip reader sees the
                            // whole archive.
                            memoryStream.Position = 0;
                            resourcePackSeekableStream = memoryStream;
                        }

                        try
                        {
                            using (var zipFile = ZipFile.Read(resourcePackSeekableStream))
                            {
                                //Iterate each file in the zip.
                                for (int i = 0; i < zipFile.Count; i++)
                                {
                                    var entry = zipFile[i];

                                    // The cleaned name is used for matching, and the raw entry
                                    // name is used to build the resource target path.
                                    var fileName = PathUtils.Clean(entry.FileName);

                                    //If this is the resource database, extract it to the base directory (in order to override the default).
                                    string targetPath = null;
                                    string targetDirectory = null;

                                    bool shouldSkipExisting = false;
                                    bool tryExtractResource = false;

                                    // The match is by prefix, so "ResourceDatabase.bin" is written
                                    // to the base directory as "CachedResourceDatabase.bin". The
                                    // flag is set before the path check and cleared again if that
                                    // check fails.
                                    if (fileName.StartsWith(resourceDatabaseFileName))
                                    {
                                        targetPath = PathUtils.Combine(baseDirectory, string.Format("Cached{0}", fileName));
                                        targetDirectory = baseDirectory;
                                        extractedResourceDatabase = true;
                                    }
                                    else if (cacheResourceDirectory != null)
                                    {
                                        // An entry "Resources/ui.3.unity3d" becomes "ui.3.unity3d"
                                        // under the cache directory.
                                        if (fileName.StartsWith(targetSourcePath))
                                        {
                                            //If this is a resource, extract it to the resource cache directory.
                                            targetPath = PathUtils.Combine(cacheResourceDirectory, entry.FileName.Substring(10));
                                            targetDirectory = cacheResourceDirectory;
                                            shouldSkipExisting = true;
                                            tryExtractResource = true;
                                        }
                                    }

                                    //If we have a target path, extract the zip entry.
                                    if (targetPath != null)
                                    {
                                        //Entries that would land outside their target directory are not extracted.
                                        if (!IsWithinDirectory(targetPath, targetDirectory))
                                        {
                                            Logger.Warn("Skipping resource pack entry \"{0}\". Target path is outside of the target directory.", entry.FileName);
                                            // Only the database entry has the base directory as
                                            // its target without being a resource, so only a
                                            // rejected database entry clears the summary flag.
                                            if (targetDirectory == baseDirectory && !tryExtractResource)
                                            {
                                                extractedResourceDatabase = false;
                                            }

                                            continue;
                                        }

                                        //If we should skip this file, let's do that.
                                        if (File.Exists(targetPath) && shouldSkipExisting)
                                        {
                                            // Cached resources that already exist are left as they
                                            // are, while the database is overwritten every time
                                            // because it never sets shouldSkipExisting.
                                            continue;
                                        }

                                        // The parent directory is created first because the file
                                        // cannot be opened without it.
                                        DirectoryUtils.EnsureDirectory(Path.GetDirectoryName(targetPath));

                                        //Extract the zip entry to the target path.
                                        using (var targetStream = File.Open(targetPath, FileMode.Create))
                                        {
                                            // The target was opened with FileMode.Create, which
                                            // truncates an existing file before the entry is
                                            // streamed in.
                                            using (var zipEntryStream = entry.OpenReader())
                                            {
                                                zipEntryStream.StreamTo(targetStream);
                                            }
                                        }

                                        if (tryExtractResource)
                                        {
                                            // Only resource entries are counted, and the database
                                            // is reported separately through its flag.
                                            resourcesExtracted++;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Only the in-memory copy is disposed here, and the stream from Jar or
                            // the file system is closed by the outer using.
                            if (isEmbedded)
                            {
                                resourcePackSeekableStream.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the extraction, and files already written stay on disk.
                    Logger.Error("Failed to extract resource pack \"{0}\": {1}", embeddedResourcePack, ex);
                }
            }
        }

        private static bool IsWithinDirectory(string path, string directory)
        {
            // The root gets exactly one trailing separator, so "/data/cache" does not match
            // "/data/cache2/x". A null or empty directory means the current directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // GetFullPath resolves "..", so "/data/cache/../x" becomes "/data/x" and is rejected.
            // The comparison is ordinal and case-sensitive.
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }
    }
}
