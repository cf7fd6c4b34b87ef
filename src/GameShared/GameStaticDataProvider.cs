/*
 * Loads static data tables from JSON or BSON files into a StaticDataSet keyed by table type and
 * hands them out on request. BeginLoading registers one load factory per type.
 * BeginBackgroundLoading runs those factories in parallel, and Get or GetDeferred start a
 * registered type's load on demand when its table is not yet present. A registered load first
 * resolves resident file paths through the resource manager, then LoadType parses the files and
 * adds the table. LoadFromDirectory skips resources, reads the StaticData.json manifest from disk
 * and loads synchronously. loaderLock guards the table set, the factory list and loadingPromises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Turbine;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Diagnostics;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.StaticResources;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace GameShared
{
	public class GameStaticDataProvider : StaticDataProvider
	{
		public const string GeneratedAssetBundleName = "GeneratedAssetBundle";
		public const string GeneratedFTUCityBuildingName = "GeneratedFTUCityBuildings";
		public const string GeneratedCityBuildingName = "GeneratedCityBuildings";
		public const string GeneratedPanelBundleName = "GeneratedPanelBundle";
		public const string GeneratedMapMarkerName = "GeneratedMapMarkers";
		public const string GeneratedSoundName = "GeneratedSoundBundle";
		public const string GeneratedAvatarPrefabsName = "GeneratedAvatarPrefabs";
		public const string GeneratedSoPShieldsName = "GeneratedSoPShields";
		public const string GeneratedMonsterBundleName = "GeneratedMonsterBundle";

		private ILogger Log {get; }
		private IResourceManager ResourceManager { get; }
		private IProfiler Profiler { get; }

		public static GameStaticDataProvider Current
		{
			// Returns null when Locator is unset, and the static StaticDataProvider methods
			// dereference the result without a check.
			get { return Locator?.Invoke();}
		}

		/// <summary>
		/// Invoked on every read of Current, so the host decides which instance is current.
		/// </summary>
		public static Func<GameStaticDataProvider> Locator { get; set; }

		/// <summary>
		/// Holds the loaded tables by type; every read and write of it in this class happens under
		/// loaderLock.
		/// </summary>
		StaticDataSet staticDataSet = new StaticDataSet();
		object loaderLock = new object();

		/// <summary>
		/// A default LoadEntry has a null PromiseFactory, which LoadImmediateDeferred treats as an
		/// unregistered type.
		/// </summary>
		struct LoadEntry
		{
			public LoadEntry(Type targetType, Func<IPromise> promiseFactory)
			{
				Guard.Argument.IsNotNull(targetType, "targetType");
				Guard.Argument.IsNotNull(promiseFactory, "promiseFactory");
				TargetType = targetType;
				PromiseFactory = promiseFactory;
			}
			public Type TargetType;
			public Func<IPromise> PromiseFactory;
		}

		IList<LoadEntry> loadStaticDataPromiseFactories = new List<LoadEntry>();
		/// <summary>
		/// Holds a key for each type registered by BeginLoading whose load has not finished: null
		/// until a load starts, then the pending promise. The key is removed when a load succeeds
		/// or fails, and after that LoadTypeDeferred returns success for that type without loading
		/// again.
		/// </summary>
		IDictionary<Type, IPromise> loadingPromises = new Dictionary<Type, IPromise>();

		IFileReader fileReader = null;

		/// <summary>
		/// fileReader may be null, in which case ReadAllBytes reads through File.OpenRead instead.
		/// </summary>
		public GameStaticDataProvider(
			IResourceManager resourceManager,
			IFileReader fileReader = null,
			IProfiler profiler = null,
			ILogManager logManager = null
		)
		{
			Guard.Argument.IsNotNull(resourceManager, "resourceManager");
			ResourceManager = resourceManager;
			this.fileReader = fileReader;
			Profiler = profiler;
			Log = logManager.EnsureInstance().GetLogger<GameStaticDataProvider>();
		}

		/// <summary>
		/// Leaves ResourceManager, Profiler and Log unset.
		/// </summary>
		protected GameStaticDataProvider()
		{
		}

		/// <summary>
		/// Registers every type in staticDataFileInfo without loading it. A type that is already
		/// registered makes Dictionary.Add throw, even across separate calls. Each factory wraps
		/// LoadTypeDeferred and logs any failure.
		/// </summary>
		public void BeginLoading(IDictionary<Type, string[]> staticDataFileInfo, bool automaticallyStartBackgroundLoading = false)
		{
			lock (loaderLock)
			{
				foreach (var entry in staticDataFileInfo)
				{
					loadingPromises.Add(entry.Key, null);
					loadStaticDataPromiseFactories.Add(new LoadEntry(
						entry.Key,
					 	() =>  LoadTypeDeferred(entry.Key, entry.Value).Catch((exc) =>
					 	{
					 		Log.Error("Failed to load static data table for \"{0}\": {1}", entry.Key, exc);
					 	})
					));
				}

				// The promise from BeginBackgroundLoading is discarded here, so errors only reach
				// the log.
				if(automaticallyStartBackgroundLoading)
					BeginBackgroundLoading();
			}
		}
			
		/// <summary>
		/// Runs every registered factory through Deferred.Parallel, passing maxConcurrency through
		/// unchanged. When transform is given, it wraps each factory before that factory runs. The
		/// returned promise logs any error when it settles.
		/// </summary>
		public IPromise BeginBackgroundLoading(
			int maxConcurrency = -1,
			Func<Func<IPromise>, Func<IPromise>> transform = null
		)
		{
			return Deferred
				.Parallel(
					loadStaticDataPromiseFactories.Select(e => transform != null? transform(e.PromiseFactory) : e.PromiseFactory),
					maxConcurrency
				)
				.Always((exc) =>
				{
					if (exc != null)
						Log.Error("An error occured while background loading static data: {0}", exc);
				});
		}

		IPromise LoadTypeDeferred(Type type, string[] filenames)
		{
			lock (loaderLock)
			{
				if(staticDataSet.Tables.ContainsKey(type))
				{
					Log.Trace("Static data already loaded: {0}", type.Name);
					return Promise.Success;
				}

				IPromise loadingPromise;
				// No key means the type was never registered or its load already ended, so nothing
				// is loaded.
				if (!loadingPromises.TryGetValue(type, out loadingPromise))
				{
					Log.Trace("Static data already loaded: {0}", type.Name);
					return Promise.Success;
				}

				// A pending promise is shared, so concurrent callers wait on one load instead of
				// parsing the files twice.
				if (loadingPromise != null)
				{
					Log.Trace("Static data already being loaded: {0}", type.Name);
					return loadingPromise;
				}

				// Filenames the resource manager cannot resolve are skipped with a warning, so the
				// list of paths can be shorter than filenames, or even empty.
				var filePathPromises = new List<IPromise<string>>();
				foreach (var filename in filenames)
				{
					var resource = ResourceManager.GetResource<StaticResourceDatabaseEntry>((ResourceId)filename);
					if (resource == null)
					{
						Log.Warn("Could not get resource for static data \"{0}\": {1}", type, filename);
						continue;
					}

					Log.Trace("Static data {0} requesting file: {1}", type.Name, filename);
					filePathPromises.Add(resource.GetResidentPathDeferred());
				}

				// Parsing runs only after every resident path is ready. The continuations take
				// loaderLock again because they may run after this lock is released. If they run
				// inline instead, C# locks are reentrant on the same thread, so this does not
				// deadlock.
				var promise = Deferred
					.WhenAll(filePathPromises)
					.Then(paths =>
						{
							Log.Trace("Static data files ready: {0}", type.Name);

							LoadType(type, paths);

							Log.Trace("Static data loaded: {0}", type.Name);
							lock (loaderLock)
								loadingPromises.Remove(type);
						}
					)
					.Catch((exc) =>
					{
						Log.Error("Static data Failed to load: {0}: {1}", type.Name, exc);
						lock (loaderLock)
							loadingPromises.Remove(type);
					});

				// An inline completion has already removed the key in Then or Catch, so only a
				// pending promise is stored for later callers to join.
				if (promise.IsCompleted)
					Log.Trace("Static data loaded inline: {0}", type.Name);
				else
					loadingPromises[type] = promise;

				return promise;
			}
		}


		/// <summary>
		/// Load table for type
		/// </summary>
		public void LoadDeferred(IDictionary<Type, string[]> typeToFilePathsDictionary)
		{
			// Loads each type synchronously on the calling thread; a type that throws is logged
			// and the remaining types still load.
			foreach (var pair in typeToFilePathsDictionary)
				try
				{
					LoadType(pair.Key, pair.Value);
				}
				catch (Exception e)
				{
					ILogger Log = LogManager.GetLogger<GameStaticDataProvider>();
					Log.Error(string.Format("Error detected while loading {0}\n{1}", pair.Key, e));
				}
		}

		/// <summary>
		/// Sizes the buffer from FileInfo.Length cast to int, so each file must be smaller than
		/// int.MaxValue bytes.
		/// </summary>
		byte[] ReadAllBytes(string path)
		{
			var finfo = new FileInfo(path);
			int byteCount = (int)finfo.Length;
			var readBytes = new byte[byteCount];

			if (fileReader != null)
				fileReader.ReadAllBytes(path, readBytes, 0, readBytes.Length);
			else using (var stream = File.OpenRead(path))
					stream.Read(readBytes, 0, byteCount);
			
			return readBytes;
		}

		void LoadBuffered(string path, Action<JsonReader> loader)
		{
			var readBytes = ReadAllBytes(path);
			// check file extension for bson
			bool isBSON = Path.GetExtension(path).Equals(".bson");

			// The extension match is exact and case-sensitive: Items.bson is read as BSON, but
			// Items.BSON is read as JSON text.
			using (var memory = new MemoryStream(readBytes))
				if (isBSON)
				{
					using (var reader = new BsonReader(memory))
						loader(reader);
				}
				else using (var reader = new StreamReader(memory))
						using (var jReader = new JsonTextReader(reader))
							loader(jReader);
		}
		
		/// <summary>
		/// Reads the file the same way as the Action overload but returns the loader's result;
		/// LoadType uses it to deserialize extra files into standalone objects.
		/// </summary>
		object LoadBuffered(string path, Func<JsonReader, object> loader)
		{
			var readBytes = ReadAllBytes(path);
			// check file extension for bson
			bool isBSON = Path.GetExtension(path).Equals(".bson");

			using (var memory = new MemoryStream(readBytes))
				if (isBSON)
				{
					using (var reader = new BsonReader(memory))
						return loader(reader);
				}
				else using (var reader = new StreamReader(memory))
						using (var jReader = new JsonTextReader(reader))
							return loader(jReader);
		}


		/// <summary>
		/// Load table for type.
		/// </summary>
		public void LoadType(Type type, IList<string> filePaths)
		{
			Guard.Argument.IsNotNull(type, "type");
			Guard.Argument.IsNotNullOrEmpty(filePaths, "filePaths");

			// Requires a non-null Profiler. For a type named ItemTable, the region name becomes
			// StaticData.Load.ItemTable.
			ProfileRegionId profileId = ProfileRegionId.Create<GameStaticDataProvider>(
				string.Format("StaticData.Load.{0}", type.Name)
			);

			using (var scope = Profiler.Capture(profileId))
			{
				// The type needs a public parameterless constructor and must implement
				// IStaticDataTable, or the cast throws.
				IStaticDataTable table = (IStaticDataTable)Activator.CreateInstance(type);

				// A simple table takes exactly one file, which is populated into the new instance
				// in place.
				if (table is ISimpleStaticDataTable)
				{
					if (filePaths.Count != 1)
						throw new Exception(
							string.Format("SimpleStaticDataTable [{0}] doesn't have exactly 1 file specified in StaticData.json\n{1}", type, filePaths)
						);

					try
					{
						LoadBuffered(
							filePaths[0],
							reader =>
							{
								JsonUtils.IncludeDefaultsSerializer.Populate(reader, table);
							}
						);
					}
					catch (Exception e)
					{
						throw new Exception(
							string.Format("Error loading {0} from File: {1}.", type, filePaths[0]), e
						);
					}
				}
				else if (table is IMultiFileStaticDataTable)
				{
					// The first file is populated into the table itself. Each later file is
					// deserialized as a separate instance of the same type and merged through
					// ProcessLoadedRecords. With three paths, one populates the table and two
					// become records.
					try
					{
						LoadBuffered(
							filePaths[0],
							reader =>
							{
								JsonUtils.IncludeDefaultsSerializer.Populate(reader, table);
							}
						);
					}
					catch (Exception e)
					{
						throw new Exception(
							string.Format("Error loading {0} from file {1}", type, filePaths[0]), e
						);
					}

					if (filePaths.Count > 1)
					{
						var multiFileTable = (IMultiFileStaticDataTable)table;
						var records = new List<object> (filePaths.Count - 1);
						for (int i = 1; i < filePaths.Count; i++)
						{
							records.Add(
								LoadBuffered(
									filePaths[i],
									reader =>
									{
										return JsonUtils.IncludeDefaultsSerializer.Deserialize(reader, type);
									}
								)
							);
						}
						multiFileTable.ProcessLoadedRecords(records);
					}
				}
				else
				{
					// A table that implements neither interface is rejected here.
					throw new Exception(
						string.Format("Invalid record type: {0}.", type)
					);
				}

				// Parsing happens outside the lock and the table is added only when complete, so
				// TryGet and GetImmediate never return a partly filled table.
				lock (loaderLock)
					staticDataSet.AddTable(table, type);
			}
		}

		/// <summary>
		/// Returns a loaded table at once. Otherwise it runs the type's registered factory, blocks
		/// the caller in Wait until that settles, then reads the set again.
		/// </summary>
		[System.Obsolete]
		public IStaticDataTable Get(Type type, StaticDataVersion version)
		{
			var staticTable = GetImmediate(type, version);

			if(staticTable != null)
				return staticTable;

			var loadPromise = LoadImmediateDeferred(type, true);
			if (loadPromise == null)
				throw new Exception(String.Format("Static data \"{0}\" has not been loaded.", type));

			loadPromise.Wait();

			return GetImmediate(type, version);
		}

		/// <summary>
		/// Only looks at tables already loaded and never starts a load; version is not consulted.
		/// </summary>
		public bool TryGet(Type type, StaticDataVersion version, out IStaticDataTable table)
		{
			lock(loaderLock)
				return staticDataSet.TryGet(type, out table);
		}

		/// <summary>
		/// Non-blocking form of Get: resolves at once from a loaded table, or else chains a lookup
		/// in the set after the registered factory's promise.
		/// </summary>
		public IPromise<IStaticDataTable> GetDeferred(Type type, StaticDataVersion version)
		{
			var staticTable = GetImmediate(type, version);

			if(staticTable != null)
				return Promise.FromValue(staticTable);

			var loadPromise = LoadImmediateDeferred(type, false);
			if (loadPromise == null)
				return Promise<IStaticDataTable>.FromException(
					new Exception(String.Format("Static data \"{0}\" has not been loaded.", type))
				);

			return loadPromise.Then(() => GetImmediate(type, version));
		}
			
		/// <summary>
		/// Takes the first entry for the type under the lock, then calls its factory outside the
		/// lock. Calling a factory more than once reuses a finished or pending load through
		/// LoadTypeDeferred's checks.
		/// </summary>
		IPromise LoadImmediateDeferred(Type type, bool logSource = false)
		{
			// Get passes true and GetDeferred passes false, so this debug line marks only blocking
			// loads.
			if(logSource && Log.IsDebugEnabled())
				Log.Debug(string.Format("Static data \"{0}\" requires immediate loading.", type));

			// check if static data was registered for load
			LoadEntry entry;
			lock (loaderLock)
				entry = loadStaticDataPromiseFactories.Where(e => e.TargetType == type).FirstOrDefault();
			
			// try to load pending load type
			return entry.PromiseFactory == null
				? Promise.FromException(
					new Exception(String.Format("Static data not scheduled for load: {0}", type.Name))
				)
				: entry.PromiseFactory();
		}

		/// <summary>
		/// Returns null when the type is not loaded; version is not consulted.
		/// </summary>
		IStaticDataTable GetImmediate(Type type, StaticDataVersion version)
		{
			lock(loaderLock)
			{
				IStaticDataTable result;
				staticDataSet.TryGet(type, out result);
				return result;
			}
		}

		/// <summary>
		/// Adds an already built table straight to the set with no file reading; the second
		/// overload passes the type to AddTable explicitly.
		/// </summary>
		public void InjectStaticDataTable<T>(T table) where T : IStaticDataTable
		{
			lock(loaderLock)
				staticDataSet.AddTable(table);
		}
		public void InjectStaticDataTable(IStaticDataTable table, Type t)
		{
			lock(loaderLock)
				staticDataSet.AddTable(table, t);
		}

		/// <summary>
		/// Walks up from startingDir, or from the current directory, to the static data folder. It
		/// then reads that folder's StaticData.json manifest and builds a map from type to paths
		/// for LoadDeferred. A group is skipped when its type string is empty, when that string
		/// does not resolve through a case-insensitive Type.GetType, or when the group lists no
		/// files.
		/// </summary>
		public void LoadFromDirectory(string startingDir = null, string searchDir = null, HashSet<string> excludedFiles = null)
		{
			var searchPath = FindStaticDataDirectory(startingDir ?? Directory.GetCurrentDirectory(), searchDir);
			var metadataFilePath = Path.Combine(searchPath, "StaticData.json");
			var manifest = JsonConvert.DeserializeObject<StaticResourceManifest>(File.ReadAllText(metadataFilePath));
			var typeToPathsMap = new Dictionary<Type, string[]>();
			foreach (var groupPair in manifest.ResourceGroups)
			{
				StaticResourceGroup group = groupPair.Value;
				if (string.IsNullOrEmpty(group.Type))
					continue;

				Type groupType = Type.GetType(group.Type, false, true);
				if (groupType == null)
					continue;

				if (group.Files == null || group.Files.Count == 0)
					continue;
				
				var fileArray = new List<string> (group.Files.Count);
				for (int i = 0; i < group.Files.Count; i++)
				{
					var filePath = group.Files[i].Path;
					// Exclusion compares file names without their extension, so an entry Items
					// excludes Data/Items.bson.
					if (excludedFiles != null && 
					    excludedFiles.Contains(Path.GetFileNameWithoutExtension(filePath)))
						continue;

					// Backslashes become the platform separator before the full path is taken, so
					// where the separator is '/', Tables\Items.json turns into Tables/Items.json.
					var adjFilePath = Path.Combine(searchPath, filePath);
					fileArray.Add(
						Path.GetFullPath(adjFilePath.Replace('\\', Path.DirectorySeparatorChar))
					);
				}
				// A group whose files were all excluded adds no entry to the map.
				if (fileArray.Count > 0)
					typeToPathsMap.Add(groupType, fileArray.ToArray());
			}

			LoadDeferred(typeToPathsMap);
		}

		/// <summary>
		/// Builds a list of asset bundles and their assets for subsequent asset bundle building.
		/// </summary>
		public IDictionary<string, HashSet<string>> GetAssetBundleManifestInfo()
		{
			// per bundle, the actual assets in that bundle
			Dictionary<string, HashSet<string>> bundlesToAssets = new Dictionary<string, HashSet<string>>();
            // Get here is the inherited static StaticDataProvider.Get, which reaches tables
            // through Current. Tables that are not IAssetBundleManifestGenerator add nothing, and
            // all the others write into the one shared bundlesToAssets map.
            lock(loaderLock)
            {
                foreach (Type t in staticDataSet.Tables.Keys)
                {
                    IStaticDataTable table = Get(t);
                    //Write base asset bundle manifest information
                    IAssetBundleManifestGenerator bundleManifestGenerator = table as IAssetBundleManifestGenerator;
                    if (bundleManifestGenerator != null)
                        bundleManifestGenerator.PopulateAssetsForBundling(bundlesToAssets);
                }
            }

            return bundlesToAssets;
		}

		/// <summary>
		/// Appends searchDir, which defaults to Assets/StaticData, to each directory from
		/// startingDir up to the root and returns the first one that exists. Starting in
		/// /proj/Build/bin, it checks /proj/Build/bin/Assets/StaticData, then
		/// /proj/Build/Assets/StaticData, then /proj/Assets/StaticData. Reaching the root without a
		/// match throws.
		/// </summary>
		protected string FindStaticDataDirectory(string startingDir, string searchDir = null)
		{
			searchDir = searchDir ?? Path.Combine("Assets", "StaticData");
			var currentPath = startingDir;
			var currentContentRoot = Path.Combine(currentPath, searchDir);

			while (!Directory.Exists(currentContentRoot))
			{
				var currentDir = Directory.GetParent(currentPath);
				if (currentDir == null)
				{
					throw new Exception(string.Format("Unable to find [{0}] walking up the tree from starting directory [{1}]", searchDir, startingDir));
				}
				currentPath = currentDir.FullName;
				currentContentRoot = Path.Combine(currentPath, searchDir);
			}

			return currentContentRoot;
		}

		/// <summary>
		/// Gives each table a child collector named after its runtime type. An exception from one
		/// table is recorded in that collector and the other tables are still verified, all under
		/// loaderLock.
		/// </summary>
		public void Verify(ErrorCollector ec)
		{
			lock (loaderLock)
			{
				foreach (IStaticDataTable table in staticDataSet.Tables.Values)
				{
					ErrorCollector recordEc = ec.Call(String.Format("{0}", table.GetType().Name));
					try
					{
						table.Verify(recordEc);
					}
					catch (Exception e)
					{
						recordEc.Add(String.Format("Exception: {0}", e));
					}
				}
			}
		}
	}
}
