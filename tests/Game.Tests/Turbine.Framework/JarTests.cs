/*
 * Tests reading zip entries through "jar:archive!/entry" paths. The constructor writes a fresh
 * archive with two text entries into a temp folder unique to the instance, and Dispose deletes
 * that folder recursively. The tests cover opening an entry directly, exact entry lookup with and
 * without a cached index, reading through the jar web request factory and then releasing the file,
 * and how paths split at the bang.
 */
using System;
using System.IO;
using System.IO.Compression;
using Turbine.IO.Compression;
using Turbine.Net;
using Xunit;

namespace Game.Tests.Turbine.Framework
{
    /// <summary>
    /// Turbine.IO.Compression: reading an entry out of a zip ("jar") by a "jar:archive!/entry" path.
    /// </summary>
    public class JarTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so archives from different tests
        /// never collide.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jar-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string archivePath;

        public JarTests()
        {
            Directory.CreateDirectory(folder);
            archivePath = Path.Combine(folder, "pack.apk");
            // The archive is disposed before any test runs. That writes its central directory and
            // closes the file, so Jar can open it.
            using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("assets/config.txt").Open()))
                    writer.Write("hello from the pack");
                using (var writer = new StreamWriter(archive.CreateEntry("assets/other.txt").Open()))
                    writer.Write("other");
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Open_ReadsTheEntryNamedAfterTheBang()
        {
            var path = "jar:" + archivePath + "!/assets/config.txt";

            Assert.True(Jar.IsSupportedPath(path));
            Assert.True(Jar.Exists(path));
            using (var reader = new StreamReader(Jar.Open(path)))
                Assert.Equal("hello from the pack", reader.ReadToEnd());
        }

        [Fact]
        public void EntryLookup_IsExactAndMissingEntriesThrowFileNotFound()
        {
            // "Config.txt" differs from the stored "config.txt" only in case and is not found, so
            // lookup is case-sensitive.
            Assert.False(Jar.Exists("jar:" + archivePath + "!/assets/Config.txt"));
            Assert.Throws<FileNotFoundException>(() => Jar.Open("jar:" + archivePath + "!/assets/missing.txt"));

            // The cached index answers the same way as a scan of the archive.
            using (var archive = Jar.GetArchive("jar:" + archivePath + "!/assets/config.txt"))
            {
                var index = Jar.CreateCachedIndex(archive, null);
                Assert.True(Jar.Exists(index, "jar:" + archivePath + "!/assets/other.txt"));
                // "assets" is only a folder prefix of the entries and not an entry of its own, so
                // the index reports that it does not exist.
                Assert.False(Jar.Exists(index, "jar:" + archivePath + "!/assets"));
            }
        }

        [Fact]
        public void UncachedRequest_ReadsTheEntryAndReleasesTheArchiveWithTheResponse()
        {
            var factory = new JarWebRequestFactory();
            // Disposing the response has to close the archive; the exclusive File.Open that
            // follows would throw an IOException if a handle stayed open.
            using (var response = factory.Create(new Uri("jar:" + archivePath + "!/assets/config.txt")).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                Assert.Equal("hello from the pack", reader.ReadToEnd());

            // The archive can be opened for sole use only once no request holds it open.
            File.Open(archivePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void ParsePath_SplitsAtTheLastBangAndRejectsPathsWithoutAnEntry()
        {
            // With two bangs, the split falls at the last one. The archive path keeps
            // "outer.apk!/inner.jar", and the entry is "a/b.txt" with its leading slash dropped.
            var info = Jar.ParsePath("jar:outer.apk!/inner.jar!/a/b.txt");
            Assert.Equal("outer.apk!/inner.jar", info.JarPath);
            Assert.Equal("a/b.txt", info.EntryPath);

            // With nothing after "!/" there is no entry, so TryParsePath returns false rather than
            // throwing.
            Assert.False(Jar.TryParsePath("jar:outer.apk!/", out _));
            // A path with neither the "jar:" prefix nor a bang makes ParsePath throw an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Jar.ParsePath("outer.apk/a.txt"));
        }
    }
}
