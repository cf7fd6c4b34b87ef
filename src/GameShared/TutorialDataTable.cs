/*
 * Imports tutorial rows from the "Main" worksheet into TutorialData entries, then checks them
 * against the sequence table and for stage rules. Each row names a sequence, a module, a data
 * type, a subtype and trailing parameters. TutorialSequence later gathers the distinct module IDs
 * for its own sequence ID from these rows, and TutorialModule splits one module's rows into
 * conditions and stages. Module lists are built on first access and then cached, so the table must
 * be loaded before a sequence's modules are first read.
 */
using Turbine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace GameShared
{
	/// <summary>
	/// Opt-in serialization means only members marked JsonProperty are written, so here just the
	/// row list.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TutorialDataTable : IWorksheetImporter, ISimpleStaticDataTable
	{
		[JsonProperty]
		private List<TutorialData> values;
		public IEnumerable<TutorialData> Values { get { return values; } }

		public IEnumerable<DataID> GetIDs()
		{
			// Several rows share a module, so IDs are de-duplicated. For example, rows for modules
			// A, A, B give A and B.
			return Values.Select(x => x.ModuleID).Distinct();
		}

		public TutorialDataTable()
		{
			values = new List<TutorialData>();
		}

		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			try
			{
				if (!worksheets.ContainsKey("Main"))
				{
					ec.Add("The worksheet requires, but does not contain a 'Main' sheet.");
					return;
				}
				string[,] overview = worksheets["Main"];
				int numEntries = overview.GetLength(0);
				// Row 0 is the header, so data starts at index 1.
				for (int i = 1; i < numEntries; i++)
				{
					TutorialData entry = this.ParseRow(overview, i, ec);
					if (entry != null)
						values.Add(entry);
				}

				// Runs only after every row has been read, so rows rejected by ParseRow are absent
				// from the checks.
				Verify(ec);
			}
			catch (Exception e)
			{
				// Any exception is recorded as an error instead of propagating. Rows already added
				// stay in the list.
				ec.Add(e.Message + "\n" + e.StackTrace);
			}
		}

		private TutorialData ParseRow(string[,] worksheet, int rowIndex, ErrorCollector ec)
		{
			// A row with no sequence ID is skipped without an error, while a missing module ID is
			// reported.
			if (string.IsNullOrEmpty(worksheet[rowIndex, 0]))
				return null;
			if (string.IsNullOrEmpty(worksheet[rowIndex, 1]))
			{
				ec.Add(string.Format("Invalid module on row {0}: No Module ID given.", rowIndex));
				return null;
			}

			TutorialData tutorialData = new TutorialData();
			tutorialData.SequenceID = DataID.GetOrCreate(worksheet[rowIndex, 0]);
			tutorialData.ModuleID = DataID.GetOrCreate(worksheet[rowIndex, 1]);

			string dataType = worksheet[rowIndex, 2];
			// Enum.Parse throws on an unknown or null name, and the catch turns that into a
			// reported row. It also accepts numeric strings, so "1" parses as well.
			tutorialData.Type = TutorialData.DataType.Invalid;
			try
			{
				tutorialData.Type = (TutorialData.DataType)Enum.Parse(typeof(TutorialData.DataType), dataType);
			}
			catch
			{
				ec.Add(string.Format("Invalid module on row {0}: Invalid Module Subtype given '{1}'", rowIndex, dataType));
				return null;
			}

			// The subtype is not checked here. Verify checks it against the enum chosen by the
			// data type.
			tutorialData.SubTypeString = worksheet[rowIndex, 3];
			tutorialData.Parameters = new List<string>();

			int numColumns = worksheet.GetLength(1);
			// Columns 4 onward are parameters, and empty cells are dropped, so later values shift
			// left. For example, the cells "a", "", "b" give ["a", "b"].
			for (int columnIndex = 4; columnIndex < numColumns; ++columnIndex)
			{
				if (string.IsNullOrEmpty(worksheet[rowIndex, columnIndex]))
				{
					continue;
				}
				else
				{
					tutorialData.Parameters.Add(worksheet[rowIndex, columnIndex]);
				}
			}

			return tutorialData;
		}

		public void Verify(ErrorCollector ec)
		{
			// Collects the stage rows of each module in table order, so that the last highlight
			// can be checked.
			Dictionary<DataID, List<TutorialStage>> highLights = new Dictionary<DataID, List<TutorialStage>>();
			var sequenceData = StaticDataProvider.Get<TutorialSequenceTable_V2>();
			foreach (var tutorial in this.Values)
			{
				if(sequenceData.Contains(tutorial.SequenceID) == false)
				{
					ec.Add(string.Format("The sequence {0} has {1} as it's sequence id but that sequence does not exist.", tutorial.DID.Name, tutorial.SequenceID.Name));
				}
				if (tutorial.Type == TutorialData.DataType.Condition)
				{
					try
					{
						Enum.Parse(typeof(TutorialCondition.ConditionType), tutorial.SubTypeString);
					}
					catch
					{
						ec.Add(string.Format("The condition {0} claims to be type {1} but that's not a recognized subtype.", tutorial.DID.Name, tutorial.SubTypeString));
					}
				}
				if (tutorial.Type == TutorialData.DataType.Stage)
				{
					try
					{
						Enum.Parse(typeof(TutorialStage.ActionType), tutorial.SubTypeString);
					}
					catch
					{
						ec.Add(string.Format("The stage {0} claims to be type {1} but that's not a recognized subtype.", tutorial.DID.Name, tutorial.SubTypeString));
					}

					if (!highLights.ContainsKey(tutorial.ModuleID))
					{
						highLights.Add(tutorial.ModuleID, new List<TutorialStage>());
					}
					highLights[tutorial.ModuleID].Add(new TutorialStage(tutorial));
				}
			}

			foreach (var pair in highLights)
			{
				// Walks each module's stages backward and stops at the first HighlightElement
				// found, so only the last highlight is checked. Its first parameter must equal
				// "hide", ignoring case. For example, [Highlight "btn", Log, Highlight "HIDE"]
				// passes, while [Highlight "hide", Highlight "btn"] fails. The reported row is the
				// stage's index within its module list.
				for (int i = pair.Value.Count - 1; i >= 0; i--)
				{
					var stage = pair.Value[i];
					if (stage.type == TutorialStage.ActionType.HighlightElement)
					{
						if (stage.parameters.Length < 1 || string.Compare(stage.parameters[0], "hide", true) != 0)
						{
							ec.Add(string.Format("The module {0} attempts to highlight an element but never hides it. Row {1}.", pair.Key.Name, i));
						}
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// One module's conditions and stages, built by scanning the whole data table for rows with
	/// that module ID. It keeps their table order.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TutorialModule : StaticDataObject
	{
		private Turbine.Logging.ILogger logger = Turbine.Logging.LogManager.GetLogger<StaticDataProvider>();
		private List<TutorialCondition> conditions = new List<TutorialCondition>();
		public IEnumerable<TutorialCondition> Conditions { get { return conditions; } }
		private List<TutorialStage> stages = new List<TutorialStage>();
		public IEnumerable<TutorialStage> Stages { get { return stages; } }

		public TutorialModule(DataID moduleID)
		{
			var dataTable = StaticDataProvider.Get<TutorialDataTable>();
			foreach (var data in dataTable.Values)
			{
				if (data.ModuleID != moduleID)
					continue;

				switch (data.Type)
				{
					case TutorialData.DataType.Condition:
						conditions.Add(new TutorialCondition(data));
						break;
					case TutorialData.DataType.Stage:
						{
							stages.Add(new TutorialStage(data));
						}
						break;
					default:
						logger.Error("Attempting to parse an unsupported data type {0}", data.Type);
						break;
				}
			}
		}

		/// <summary>
		/// Every condition must hold. A module with no conditions always qualifies.
		/// </summary>
		internal bool DoesMeetConditions()
		{
			foreach (var cond in conditions)
			{
				if (!cond.DoesMeetCondition())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Same rule as DoesMeetConditions, but each condition is given the trigger's source and
		/// argument. No conditions means true.
		/// </summary>
		internal bool DoesMeetTriggerCondition(string triggeredBy, string triggeredWith)
		{
			foreach (var cond in conditions)
			{
				if (!cond.DoesMeetCondition(triggeredBy, triggeredWith))
					return false;
			}

			return true;
		}
	}

	/// <summary>
	/// A sequence whose modules come from the data table rows carrying its DID.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TutorialSequence : StaticDataObject
	{
		private Turbine.Logging.ILogger logger = Turbine.Logging.LogManager.GetLogger<StaticDataProvider>();
		/// <summary>
		/// Filled on first access through ModuleList and never rebuilt afterward.
		/// </summary>
		private List<TutorialModule> moduleCache = null;

		[JsonProperty, WorksheetField("Updating Sequence", false)]
		public DataID UpdatingSequence;
		[JsonProperty, WorksheetField("SaveManually", false)]
		public bool SaveManually = false;
		[JsonProperty, WorksheetField("Priority", false)]
		public long Priority { get; set; }
		[JsonProperty, WorksheetField("Version", false)]
		public int Version { get; set; }

		public TutorialSequence() { }
		private List<TutorialModule> ModuleList
		{
			get
			{
				EnsureListOfModules();
				return moduleCache;
			}
		}
		public IEnumerable<TutorialModule> Modules { get { return ModuleList; } }
		public int NumberOfModules { get { return ModuleList.Count; } }
		public TutorialModule GetModuleByIndex(int index)
		{
			// Rejects negative and too-large indexes with an exception instead of returning null.
			if (index < 0 || this.ModuleList.Count <= index)
			{
				throw new ArgumentOutOfRangeException(string.Format("Attempt at getting module {0} failed. Provided index is out of range.", index));
			}
			return this.ModuleList[index];
		}

		/// <summary>
		/// True when the index reaches the last module or beyond. With 3 modules, index 2 is
		/// complete and index 1 is not. With zero modules, even -1 (nothing done) counts as
		/// complete.
		/// </summary>
		public bool IsComplete(int currentIndex)
		{
			return currentIndex >= ModuleList.Count - 1;
		}

		private void EnsureListOfModules()
		{
			if (moduleCache == null)
			{
				GenerateListOfModules();
			}
		}

		private void GenerateListOfModules()
		{
			moduleCache = new List<TutorialModule>();

			var dataTable = StaticDataProvider.Get<TutorialDataTable>();
			// Only rows whose sequence ID equals this sequence's DID count. Each module ID gets
			// one TutorialModule.
			var moduleIDs = dataTable.Values.Where(x => x.SequenceID == DID).Select(x => x.ModuleID).Distinct();
			foreach (var moduleID in moduleIDs)
			{
				moduleCache.Add(new TutorialModule(moduleID));
			}
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class TutorialSequenceTable_V2 : StaticDataObjectTable<TutorialSequence>
	{
		public TutorialSequence FindMoreUpToDateSequence(TutorialSequence outdatedSequence)
		{
			// Returns the first sequence whose UpdatingSequence names this one. It returns null
			// early when this one has no valid ID, since nothing can name it then.
			if (outdatedSequence.DID == DataID.Invalid)
				return null;

			foreach (TutorialSequence sequence in Values)
			{
				if (sequence.UpdatingSequence == outdatedSequence.DID)
				{
					return sequence;
				}
			}
			return null;
		}
	}
}
