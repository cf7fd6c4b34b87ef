/*
 * Imports spreadsheet worksheets into the static data table whose manifest file entry has the same
 * name as the spreadsheet. FindMatchForSpreadsheet must run first: it finds the static data folder
 * and validator, collects JSON schema paths per table type, and instantiates the matching
 * importer. ImportWorksheets then loads the other static data, runs the main importer and any
 * extra importers, and verifies the result. It checks each output against its schemas with an
 * external process and compares DataIDs with the checked-in revision. The JSON outputs are written
 * only after collected errors are thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using Turbine;
using Turbine.Resources;
using System.Linq;
using Turbine.StaticResources;
using Newtonsoft.Json.Linq;
using Turbine.DependencyInjection;

namespace GameShared
{
	public class WorksheetImportManager : GameStaticDataProvider, IWorksheetImportManager
	{
		///<summary>
		/// file path
		///</summary>
		protected string m_filePath;

		///<summary>
		/// instance of the importer class being used on this file path
		///</summary>
		protected IWorksheetImporter m_matchingRecord;

		///<summary>
		/// Path to static data validation.
		///</summary>
		protected string validationPath;

		private string m_staticDataDirectory;
		public string StaticDataDirectory { 
			get {
				return m_staticDataDirectory;
			} 
			private set {
				m_staticDataDirectory = value;
			} 
		}

		public WorksheetImportManager(string filename)
		{
			m_filePath = filename;
		}

		/// <summary>
		/// Schema file paths per table type. Cleared on each FindMatchForSpreadsheet and added to
		/// from every manifest group of the same type that is searched.
		/// </summary>
		protected Dictionary<System.Type, List<string>> schemasByType = new Dictionary<System.Type, List<string>>();

		public class StaticResourceGroupAndSchemas : StaticResourceGroup  
		{
			[JsonProperty("schemas")]
			public List<StaticResourceFileInfo> Schemas { get; set;}
		}

		public class StaticResourceManifestAndSchemas  
		{
			[JsonProperty("resourceGroups")]
			public IDictionary<string, StaticResourceGroupAndSchemas> ResourceGroups { get; set;}
		}

		public bool FindMatchForSpreadsheet(string fullSpreadsheetPath){
			string fileNameNoExt = Path.GetFileNameWithoutExtension(fullSpreadsheetPath);

			// find the static data folder
			string staticDataFolder = FindStaticDataDirectory(System.IO.Path.GetDirectoryName(fullSpreadsheetPath), null);
			m_staticDataDirectory = staticDataFolder;
			// The validator executable is expected two folders above the static data folder. Its
			// absence is fatal before any manifest is read.
			validationPath = new System.Uri(Path.Combine(staticDataFolder, @"..\..\Tools\JsonValidate\bin\Release\JsonValidate.exe")).LocalPath;

			if(!File.Exists(validationPath)){
				throw new System.Exception(string.Format("Validation path did not exist! {0}", validationPath));
			}

			var staticDataManifestPath = Path.Combine(staticDataFolder, "StaticData.json");
			var staticDataToolsFolder = Path.Combine(staticDataFolder, "Tools");
			var staticDataToolsManifestPath = Path.Combine(staticDataToolsFolder, "StaticData.json");

			// The main manifest is searched before the Tools manifest. The search stops at the
			// first manifest with a match, so a later manifest's schemas are gathered only if an
			// earlier one had no match.
			var manifestPaths = new List<string>{staticDataManifestPath, staticDataToolsManifestPath};
			schemasByType.Clear();

			bool foundMatchingRecord = false;
			foreach(var manifestPath in manifestPaths){
				var staticDataManifestAndSchema = JsonConvert.DeserializeObject<StaticResourceManifestAndSchemas>(File.ReadAllText(manifestPath));

				if (FindMatchForSpreadsheetInManifest(staticDataManifestAndSchema, staticDataFolder, fileNameNoExt))
				{
					foundMatchingRecord = true;
					break;
				}
			}

			return foundMatchingRecord;
		}

		/// <summary>
		/// Resets m_matchingRecord, then walks every group and skips groups with no Type or no
		/// files. It collects schemas for each group whose type resolves, and picks that group's
		/// type when a file name without extension equals fileNameNoExt, ignoring case.
		/// </summary>
		private bool FindMatchForSpreadsheetInManifest(StaticResourceManifestAndSchemas staticDataManifest, string rootFolder, string fileNameNoExt){
			m_matchingRecord = null;
			foreach(var kvp in staticDataManifest.ResourceGroups){
				var group = kvp.Value;
				if(String.IsNullOrEmpty(group.Type)){
					// Not all resource groups are static data. Skip any of these that we encounter.
					continue;
				}

				if(group.Files == null || group.Files.Count == 0){
					continue;
				}

				// Resolved case-insensitively without throwing. A null result is an error only if
				// one of the group's files matches.
				var t = System.Type.GetType(group.Type, false, true);

				if(group.Schemas != null && t != null){
					List<string> schemas;
					
					if(!schemasByType.TryGetValue(t, out schemas)){
						schemas = new List<string>();
						schemasByType.Add(t, schemas);
					}

					// Schema paths are relative to rootFolder and are turned into local paths
					// through Uri.
					schemas.AddRange(group.Schemas.Select((schemaInfo) => new Uri(Path.Combine(rootFolder,schemaInfo.Path)).LocalPath).ToList());
				}

				for(int i=0;i<group.Files.Count;i++){
					var file = group.Files[i].Path;
					if(fileNameNoExt.Equals(Path.GetFileNameWithoutExtension(file), StringComparison.OrdinalIgnoreCase)){
						if(t == null){
							throw new System.Exception(string.Format("Found matching type {0}, but couldn't get the type!", group.Type));
						}
						// A second matching file anywhere in this manifest throws instead of
						// replacing the first match.
						if(m_matchingRecord != null){
							throw new System.Exception(string.Format("Found two matching types: {0} but already had {1}", group.Type, m_matchingRecord.GetType()));
						}
						// The group type must implement IWorksheetImporter and have a public
						// parameterless constructor, or CreateInstance or this cast throws.
						m_matchingRecord = (IWorksheetImporter) System.Activator.CreateInstance(t);
					}
				}
			}

			return m_matchingRecord != null;
		}

		/// <summary>
		/// Builds a fresh service provider with an empty resource provider. It installs that
		/// provider and the GameStaticDataProvider it resolves as the global locators before
		/// loading.
		/// </summary>
		private void LoadStaticData(string filename, HashSet<string> excludedFiles)
		{
			var serviceProvider = ServiceProvider.Build(services=>{
				IServiceCollectionExtensions.AddDataIDService(services);
				ResourceServiceCollectionExtensions.AddResourceDatabase(services);
				services.AddSingleton<IResourceProvider, Turbine.Resources.ResourceProviders.Empty.EmptyResourceProvider>();
				ResourceServiceCollectionExtensions.AddResourceManager(services);
				ServiceProviderComponentIntegration.AddStaticDataProvider<GameStaticDataProvider>(services);
				IServiceCollectionExtensions.AddItemTypeImplementations(services);
				LoggingServiceCollectionExtensions.AddNullLogManager(services);
				services.AddSingleton(new GameShared.Map.RStarTreeConfig());
			});
			ServiceProvider.Locator = ()=>serviceProvider;
			var prov = ServiceProvider.Current.GetRequiredService<GameStaticDataProvider>();
			GameStaticDataProvider.Locator = ()=>prov;

			// Loads the data files in the spreadsheet's folder, skipping the names in
			// excludedFiles, which are the outputs this import regenerates.
			prov.LoadFromDirectory(Path.GetDirectoryName(filename),null, excludedFiles);
		}

		/// <summary>
		/// Needs a prior successful FindMatchForSpreadsheet. prepareFileForWriting supplies the
		/// stream for each output file name. getCheckedInRevision may return null, which skips the
		/// DataID comparison for that file.
		/// </summary>
		public void ImportWorksheets(Dictionary<string,string[,]> worksheets, Func<string, Stream> prepareFileForWriting, Func<string, Stream> getCheckedInRevision)
		{
			if(m_matchingRecord == null){
				throw new System.Exception("No matching record was found for the spreadsheet!");
			}

			var fileNameNoExtension = Path.GetFileNameWithoutExtension(m_filePath);
			var matchingRecordType = m_matchingRecord.GetType();

			var excludedFilesNames = MakeExcludedFilesHashSet(matchingRecordType, fileNameNoExtension);
			LoadStaticData(m_filePath, excludedFilesNames);

			var errorCollector = ErrorCollector.CreateRoot(m_filePath);

			m_matchingRecord.ImportWorksheets(this, worksheets, errorCollector);
			// The main table is merged or injected before the extra importers run and before
			// Verify, so both see it in the static data.
			AddToStaticData((IStaticDataTable)m_matchingRecord, matchingRecordType);
			var additionalStaticDataTables = new List<IWorksheetImporter>();

			// import the extra importers
			var extraImporters = matchingRecordType.GetCustomAttribute<WorksheetExtraImporters>(false);

			if(extraImporters != null)
			{
				foreach(var importer in extraImporters.Importers)
				{
					// Each extra importer reads the same worksheets under its own error context
					// and is added under its own type.
					var instanceOfImporter = (IWorksheetImporter) Activator.CreateInstance(importer);
					instanceOfImporter.ImportWorksheets(this,worksheets,errorCollector.Call(string.Format("importing using {0}", importer.Name)));
					AddToStaticData((IStaticDataTable)instanceOfImporter, importer);
					additionalStaticDataTables.Add(instanceOfImporter);
				}
			}

			StaticDataProvider.Verify(errorCollector);

			var outputs = new List<KeyValuePair<IWorksheetImporter,string>>();
			outputs.Add(new KeyValuePair<IWorksheetImporter,string>(m_matchingRecord,string.Format("{0}.json", fileNameNoExtension)));

			foreach(var item in additionalStaticDataTables)
			{
				// Extra outputs combine the spreadsheet name and the importer class name. For
				// example, spreadsheet Items with importer ItemExtras gives Items_ItemExtras.json,
				// the same pattern MakeExcludedFilesHashSet uses without the extension.
				outputs.Add(new KeyValuePair<IWorksheetImporter,string>(item,string.Format("{0}_{1}.json", fileNameNoExtension, item.GetType().Name)));
			}

			var validationLogFile = Path.Combine(Path.GetTempPath(), "JsonValidation.log");
			File.WriteAllText(validationLogFile, string.Format("Json Validation Log {0}\n",DateTime.Now));

			foreach(var kvp in outputs)
			{
				var obj = kvp.Key;
				var type = obj.GetType();
				List<string> schemasForType;
				// Schemas are looked up by exact type first, then by each base type in turn. An
				// output with no schemas found is not validated here but is still written later.
				if(!schemasByType.TryGetValue(type, out schemasForType))
				{
					var baseType = type.BaseType;
					while(baseType != null){
						if(schemasByType.TryGetValue(baseType, out schemasForType)){
							break;
						}
						baseType = baseType.BaseType;
					}
					if(schemasForType == null || schemasForType.Count == 0){
						continue;
					}
				}
				var ec = errorCollector.Call(string.Format("Serializing {0}: {1}", type, kvp.Value));
				// Each output is serialized to a temp file named after its type, and that path is
				// passed to the validator.
				var url = new Uri(Path.Combine(Path.GetTempPath(), string.Format("temp_{0}.json", type)));
				JsonUtils.Serialize(obj, new FileStream(url.LocalPath, FileMode.Create), false);

				for(int i=0;i<schemasForType.Count;i++)
				{
					var schemaEc = ec.Call(string.Format("Schema: {0}", schemasForType[i]));

					ProcessStartInfo startInfo = new ProcessStartInfo();
					startInfo.FileName = validationPath;
					startInfo.Arguments = string.Format("\"{0}\" \"{1}\"",url.LocalPath, schemasForType[i]);
					startInfo.CreateNoWindow = true;
					startInfo.RedirectStandardError = true;
					startInfo.UseShellExecute = false;

					Process p = new Process();
					p.StartInfo = startInfo;
					p.Start();


					// Standard error is read to the end before WaitForExit, so a validator that
					// fills the pipe cannot block waiting for a reader.
					string output = p.StandardError.ReadToEnd();
					p.WaitForExit();

					// A non-zero exit code turns each line of the validator's error output into
					// its own error under that schema's context.
					if(p.ExitCode != 0){
						foreach(var line in output.Split('\n')){
							schemaEc.Add(line.Trim());
						}
					}

					// Every schema check, passing or failing, is appended to JsonValidation.log in
					// the temp folder, which was overwritten earlier in this import.
					File.AppendAllText(validationLogFile,string.Format("Validated {0} with schema {1}: {2}\n",kvp.Value, schemasForType[i], p.ExitCode == 0 ? "Success!" : string.Format("Failure:\n{0}", output)));
				}
			}

			// Reports DataIDs present in the checked-in revision but absent from the new output,
			// unless the output type carries ExcludeFromDataIDRemovalValidation.
			foreach(var kvp in outputs)
			{
				var matchingType = kvp.Key.GetType();
				ExcludeFromDataIDRemovalValidation removalAttrib = matchingType.GetCustomAttribute<ExcludeFromDataIDRemovalValidation>(false);

				if(removalAttrib != null)
					continue;

				var checkedInRevisionStream = getCheckedInRevision(kvp.Value);
				if(checkedInRevisionStream == null){
					continue;
				}

				IWorksheetImporter checkedInObj = null;
				try{
					checkedInObj = JsonUtils.Deserialize(checkedInRevisionStream,matchingType) as IWorksheetImporter;
				}
				catch(Exception e){
					// A revision that cannot be deserialized is recorded as an error, and its
					// comparison is skipped.
					errorCollector.Add(string.Format("Can not deserialize checked-in revision of {0} to {1}\n{2}", kvp.Value, matchingType, e.Message));
				}

				if(checkedInObj == null){
					continue;
				}

				var currentIDs = kvp.Key.GetIDs();
				var previousIDs = checkedInObj.GetIDs();

				if(previousIDs == null){
					continue;
				}

				// For example, previous {A, B, C} and current {A, C} reports B, by its name when
				// it has one, otherwise by its ID.
				var deletedIDsFromPrevious = previousIDs.Except(currentIDs);
				var ec = errorCollector.Call(string.Format("Deleted checked-in DataIDs for [{0}]({1}) detected:", kvp.Value,matchingType));

				foreach(var deletedID in deletedIDsFromPrevious)
				{
					if(deletedID.Name == null)
					{
						ec.Add(string.Format("{0}",deletedID.ID));
					}
					else
					{
						ec.Add(string.Format("{0}",deletedID.Name));
					}
				}
			}

			// Writing happens only after this call returns, so no output file is written when it
			// throws on collected errors.
			errorCollector.ThrowErrors();

			foreach(var kvp in outputs)
			{
				JsonUtils.Serialize(kvp.Key, prepareFileForWriting(kvp.Value),false);
			}
		}

		/// <summary>
		/// An existing table of type t takes the new records through ProcessLoadedRecords and must
		/// implement IMultiFileStaticDataTable, or the cast throws. Otherwise the table is injected
		/// as new.
		/// </summary>
		public static void AddToStaticData(IStaticDataTable tab, System.Type t)
		{
			IStaticDataTable otherTable;
			if(StaticDataProvider.TryGet(t, out otherTable))
			{
				// merge records if the table already exists - this is for merging .json files that are part of the StaticData
				var table = (IMultiFileStaticDataTable)otherTable;
				table.ProcessLoadedRecords(new IStaticDataTable[]{tab});
			}
			else
			{
				ServiceProviderExtensions.GetRequiredService<GameStaticDataProvider>(ServiceProvider.Current).InjectStaticDataTable(tab, t);
			}
		}

		/// <summary>
		/// Returns the names without extension that LoadStaticData must skip: the spreadsheet's own
		/// output and one name per extra importer, matching the output names ImportWorksheets
		/// writes.
		/// </summary>
		protected HashSet<string> MakeExcludedFilesHashSet(System.Type matchingRecordType, string fileNameNoExtension)
		{
			var excludedFilesNames = new HashSet<string>();
			excludedFilesNames.Add(fileNameNoExtension);
			var extraImporters = matchingRecordType.GetCustomAttribute<WorksheetExtraImporters>(false);
			if(extraImporters != null)
			{
				foreach(var importer in extraImporters.Importers)
				{
					excludedFilesNames.Add(string.Format("{0}_{1}", fileNameNoExtension, importer.Name));
				}
			}

			return excludedFilesNames;
		}
	}
}
