/*
 * Finds resources stored inside jar archives. A resource's full path is the root path followed by
 * the formatter's path with forward slashes. The archive part of that path is opened once, and its
 * entry index is kept in this provider's dictionaries, so later lookups in the same archive reuse
 * it. A resource is present when Jar.Exists finds its path in that index.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using Turbine.IO.Compression;
using Turbine.Resources.ResourceProviders.Physical;

namespace Turbine.Resources.ResourceProviders.Jar
{
	public class JarResourceProvider
		: IResourceProvider
    {
        private Dictionary<string, ZipFile> cachedArchives = new Dictionary<string, ZipFile>();
        private Dictionary<string, HashSet<string>> cachedArchiveEntries = new Dictionary<string, HashSet<string>>();

        public string RootPath { get; }

        public IResourcePathFormatter ResourcePathFormatter { get; }

        public JarResourceProvider(string rootPath, IResourcePathFormatter resourcePathFormatter)
		{
			Guard.Argument.IsNotNullOrEmpty(rootPath, nameof(rootPath));
			Guard.Argument.IsNotNull(resourcePathFormatter, nameof(resourcePathFormatter));
			this.RootPath = rootPath;
			this.ResourcePathFormatter = resourcePathFormatter;
		}

		private string GetJarPath(IResourceMetadata resourceMetadata)
		{
			var resourcePath = this.ResourcePathFormatter.GetResourcePath(resourceMetadata).Replace('\\', '/');
			// No separator is inserted, so RootPath must end with one. For example, root "a/" and
			// formatter path "tex.3" give "a/tex.3".
			return $"{this.RootPath}{resourcePath}";
		}

        public bool IsResident(IResourceMetadata resourceMetadata)
        {
            var jarPath = GetJarPath(resourceMetadata);
            return Turbine.IO.Compression.Jar.Exists(GetOrCreateCachedEntries(jarPath), jarPath);
        }

        public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
        {
            var jarPath = GetJarPath(resourceMetadata);
            if (!Turbine.IO.Compression.Jar.Exists(GetOrCreateCachedEntries(jarPath), jarPath))
                return null;

            // The combined jar path becomes the info's resident path.
            return new PhysicalResourceInfo(resourceMetadata, jarPath);
        }

        /// <summary>
        /// Keyed by the archive path parsed from the full path, so every resource in one archive
        /// shares one opened archive and one index. The first lookup in an archive opens it and
        /// builds both entries.
        /// </summary>
        HashSet<string> GetOrCreateCachedEntries(string resourceRootedPath)
        {
            var jarPath = Turbine.IO.Compression.Jar.ParsePath(resourceRootedPath).JarPath;
            if (!cachedArchives.ContainsKey(jarPath))
            {
                cachedArchives[jarPath] = Turbine.IO.Compression.Jar.GetArchive(resourceRootedPath);
                cachedArchiveEntries[jarPath] = Turbine.IO.Compression.Jar.CreateCachedIndex(cachedArchives[jarPath], resourceRootedPath);
            }
            return cachedArchiveEntries[jarPath];
        }
    }
}
