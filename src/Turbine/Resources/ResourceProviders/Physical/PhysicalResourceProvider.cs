/*
 * Serves resources from files under a root directory, each at the formatter's path combined with
 * the root. A resource exists only if that file exists, and its info returns the file path
 * directly.
 */
using System.IO;

namespace Turbine.Resources.ResourceProviders.Physical
{
	public class PhysicalResourceProvider
		: IResourceProvider
	{
		public string RootPath { get; }

		public IResourcePathFormatter ResourcePathFormatter { get; }

		public PhysicalResourceProvider(string rootPath, IResourcePathFormatter resourcePathFormatter)
		{
			Guard.Argument.IsNotNullOrEmpty(rootPath, nameof(rootPath));
			Guard.Argument.IsNotNull(resourcePathFormatter, nameof(resourcePathFormatter));
			this.RootPath = rootPath;
			this.ResourcePathFormatter = resourcePathFormatter;
		}

		private string GetPhysicalPath(IResourceMetadata resourceMetadata)
		{
			var resourcePath = this.ResourcePathFormatter.GetResourcePath(resourceMetadata);
			// Path.Combine returns the formatter path unchanged if it is rooted. Otherwise, root
			// "res" and "tex.3" give res/tex.3 with the platform separator.
			return Path.Combine(this.RootPath, resourcePath);
		}

		public bool IsResident(IResourceMetadata resourceMetadata)
		{
			var physicalPath = this.GetPhysicalPath(resourceMetadata);
			return File.Exists(physicalPath);
		}

		public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
		{
			var physicalPath = this.GetPhysicalPath(resourceMetadata);
			// Existence is checked only at lookup time; the returned info does not check it again.
			if (!File.Exists(physicalPath))
				return null;

			return new PhysicalResourceInfo(resourceMetadata, physicalPath);
		}
	}
}
