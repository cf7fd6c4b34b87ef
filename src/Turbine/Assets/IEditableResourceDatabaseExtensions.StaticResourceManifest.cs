/*
 * Reads a JSON static resource manifest and fills an editable resource database from it. For each
 * resource group it first adds one entry per listed file, then one entry for the group itself.
 * Each file entry records the file's SHA-1 hash, byte size and a timestamp. File paths in the
 * manifest are resolved against the manifest's own directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Turbine.IO;
using Turbine.Resources;
using Turbine.StaticResources;

namespace Turbine.Assets {
	public static partial class IEditableResourceDatabaseExtensions {

		public static void LoadStaticResourceManifest(this IEditableResourceDatabase editableResourceDatabase, string staticResourceManifest) {
			Guard.Argument.IsNotNull(editableResourceDatabase, "editableResourceDatabase");

			var parsedManifest = JsonConvert.DeserializeObject<StaticResourceManifest>(File.ReadAllText(staticResourceManifest));
			var staticResourceManifestPath = Path.GetDirectoryName(staticResourceManifest);

			foreach (var resourceGroup in parsedManifest.ResourceGroups){
				foreach (var resourceFile in resourceGroup.Value.Files) {
					// Manifest paths are relative to the folder holding the manifest, so
					// "img/a.png" in "data/manifest.json" becomes "data/img/a.png".
					var resourceFilePath = PathUtils.Combine(staticResourceManifestPath, resourceFile.Path);
					Path.GetFullPath(resourceFilePath);

					// The entry name is only the file name with its folders dropped, so "a/x.png"
					// and "b/x.png" are both named "x.png".
					AddResourceToDatabase(editableResourceDatabase, Path.GetFileName(resourceFilePath), resourceFilePath);
				}

				// The group entry is added after its files and lists every manifest file name,
				// including files skipped because they are missing on disk.
				AddResourceGroupToDatabase(editableResourceDatabase, resourceGroup.Key, resourceGroup.Value);
			}
		}

		public static void AddResourceToDatabase(IEditableResourceDatabase editableResourceDatabase, string resourceName, string staticResourceFilePath) {
			// don't attempt to add files that don't actually exist
			if (!File.Exists(staticResourceFilePath)) {
				return;
			}

			// Get the current UTC time as the last modified time
			TimeSpan timeSinceEpoch = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
			// Convert.ToUInt32 rounds the fractional seconds to the nearest whole second.
			uint timestamp = Convert.ToUInt32(timeSinceEpoch.TotalSeconds);

			// Build the initial entry
			string hash = string.Empty;
			long fileSize = 0;
			using (FileStream stream = new FileStream(staticResourceFilePath, FileMode.Open, FileAccess.Read)) {
				// The length is read before hashing, while the stream is still at position zero.
				fileSize = stream.Length;
				// The 20-byte digest becomes 40 uppercase hex characters, for example bytes 0A 1F
				// give "0A-1F" and then "0A1F".
				hash =  BitConverter.ToString(SHA1.Create().ComputeHash(stream)).Replace("-", string.Empty);
			}

			StaticResourceDatabaseEntry entry = new StaticResourceDatabaseEntry(resourceName, hash, staticResourceFilePath, fileSize, timestamp);
			editableResourceDatabase.AddEntry(entry);
		}

		public static void AddResourceGroupToDatabase(IEditableResourceDatabase editableResourceDatabase, string resourceGroupName, StaticResourceGroup resourceGroup) {
			var fileNames = resourceGroup.Files.Select(f => Path.GetFileName(f.Path)).ToArray();
			// A null or empty type string gives a null type, and a name that Type.GetType cannot
			// resolve also gives null.
			var resourceGroupType = string.IsNullOrEmpty(resourceGroup.Type) ? null : Type.GetType(resourceGroup.Type);

			StaticResourceDatabaseGroupEntry entry = new StaticResourceDatabaseGroupEntry(new ResourceId(resourceGroupName), resourceGroupType, fileNames, resourceGroup.Priority);
			editableResourceDatabase.AddEntry(entry);
		}
	}
}
