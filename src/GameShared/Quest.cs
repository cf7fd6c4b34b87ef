/*
 * Defines a quest row read from the Quests worksheet and checks it against other static tables.
 * Reading runs the base field reader, then splits the Stat Name column on dots in ProcessStat,
 * which validates each stat kind and may rewrite StatName with a sub-ID and set GoToTarget. Verify
 * checks priority, category, starting point, stat goal, reward and building target, and reports
 * each problem to the ErrorCollector instead of stopping. The ParseStat helpers later read the
 * stored StatName back into a research category or a troop class and tier.
 */
using System;
using System.Collections.Generic;
using GameShared.Combat;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[]{ STAT_NAME})]
	public class Quest : StaticDataObject
	{
		public enum QuestStartingPoint
		{
			relative,
			absolute
		}

		private const string STAT_NAME = "Stat Name";

		[JsonProperty]
		[WorksheetField]
		public string Name { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public string Description { get; private set; }

		[JsonProperty("Icon1")]
		[WorksheetField("Icon 1")]
		public string Icon1Name { get; private set; }

		// When this quest's asset is missing, returns the reserved fallback quest's icon name, and
		// does not check that name for an asset of its own.
		public string Icon1
		{
			get
			{
				if (AssetUtils.HasAsset(Icon1Name))
				{
					return Icon1Name;
				}
				else
				{
					var questTable = StaticDataProvider.Get<QuestTable>();
					Quest fallback = questTable.Get((long)ReservedDataID.FallbackQuest);
					return fallback.Icon1Name;
				}				
			}
		}

		[JsonProperty("Icon2")]
		[WorksheetField("Icon 2")]
		public string Icon2Name { get; private set; }

		public string Icon2
		{
			get
			{
				if (AssetUtils.HasAsset(Icon2Name))
				{
					return Icon2Name;
				}
				else
				{
					var questTable = StaticDataProvider.Get<QuestTable>();
					Quest fallback = questTable.Get((long)ReservedDataID.FallbackQuest);
					return fallback.Icon2Name;
				}
			}
		}


		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		[WorksheetField]
		public int Priority { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public DataID Category { get; private set; }

                [JsonProperty]
                [WorksheetField("Go To Type")]
                public string GoToType { get; private set; }
                
                // Not read from a worksheet column: ReadFromExcelWorksheet sets it from the stat,
                // either to a building DID or, for client-authoritative quests, to a DataID made
                // from StatName.
                [JsonProperty]
                public DataID GoToTarget { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		[WorksheetField]
		public bool Enabled { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public string StartingPoint { get; private set; }
		
		// Holds the stat as read, or as rewritten by ProcessDataIDStat with the sub-key replaced
		// by id.ID, which ParseStatForResearchCategory later parses as an Int64.
		[JsonProperty]
		public string StatName { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Stat Goal")]
		public string StatGoal { get; private set; }
		
		[JsonProperty]
		[WorksheetField]
		public bool Revoked { get; private set; }

		[JsonProperty]
		[WorksheetField("{{Prereq Quest \\d+}}")]
		public List<DataID> PrerequisiteQuests { get; private set; }

		[JsonProperty]
		[WorksheetField("Client Auth")]
		public bool ClientAuthoritative { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Get Details on Bestow")]
		public bool GetDetailsOnBestow { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public DataID Reward { get; private set; }

		[JsonProperty]
		[WorksheetField]
		public int RecommendedOrder { get; private set; }

		[JsonProperty]
		[WorksheetField("Triggers App Rating Request", isRequired: true)]
		public bool TriggersAppRating { get; private set; }

		public Quest()
		{

		}

		public override string MainSheet
		{
			get { return "Quests"; }
		}

		public override void Verify (ErrorCollector ec)
		{
			base.Verify (ec);

			var categoryTable = StaticDataProvider.Get<QuestCategoryTable>();

			if (Priority <= 0)
			{
				ec.Add(string.Format("Priority [{0}] for quest [{1}] must be greater than 0", Priority, DID.Name));
			}

                        if (categoryTable.Get(Category) == null)
                        {
                                ec.Add(string.Format("Invalid category [{0}] provided for quest [{1}]", Category.Name, DID.Name));
	                        }

			// Only the names relative and absolute are accepted; a null or empty value is
			// reported as invalid.
			if (string.IsNullOrEmpty(StartingPoint) || !Enum.IsDefined(typeof(QuestStartingPoint), StartingPoint))
                        {
                                ec.Add(string.Format("Invalid Starting Point [{0}] provided for quest [{1}]", StartingPoint, DID.Name));
                        }

                        // Unparsable goal text and a goal of -1 are both reported as invalid.
                        int statGoal = -1;
                        if (!Int32.TryParse(StatGoal, out statGoal) || -1 == statGoal)
                        {
                                ec.Add(string.Format("Invalid Stat Goal [{0}] provided for quest [{1}]", StatGoal, DID.Name));
                        }
                        
                        var rewardTable = StaticDataProvider.Get<RewardTable>();
                        if (rewardTable.Get(Reward) == null)
                        {
                                ec.Add(string.Format("Invalid Reward [{0}] provided for quest [{1}]", Reward.Name, DID.Name));
                        }

                        // Only the building go-to type has its target checked; any other GoToType,
                        // including null, passes without a check.
                        switch (GoToType)
                        {
                                case "building":
					var buildingTable = StaticDataProvider.Get<BuildingTable>();
					if (buildingTable.Get(GoToTarget) == null)
					{
						ec.Add(string.Format("Invalid Go To Target [{0}] for type [{1}] for quest [{2}]",
							GoToTarget.Name, GoToType, DID.Name));
					}
					break;
			}
		}

		// Looks up the sub-key of a two-part stat such as tech.<defname> in table T and returns
		// the row, or null for one part, too many parts or no match. With two parts, StatName
		// becomes the type plus id.ID even when the lookup fails. Every call reports
		// client-authoritative quests as an error.
		private O ProcessDataIDStat<T, O>(string[] statComponents, ErrorCollector ec) where T : StaticDataObjectTable<O> where O : StaticDataObject, new()
		{
			if (ClientAuthoritative)
			{
				ec.Add("stat should not be marked as Client Authoritative!");
			}
			
			string statType = statComponents[0];

			if (statComponents.Length > 2)
			{
				ec.Add(string.Format("Too many .s detected. {0} stats can be just {1} or {2}.<defname>", statType, statType, statType));
				return null;
			}
			else if(statComponents.Length == 1)
			{
				StatName = statType;
				return null;
			}
			else
			{
				string subKey = statComponents[1];
				DataID id = DataID.GetOrCreate(subKey);
				T table = StaticDataProvider.Get<T>();
				O excelObj = table.Get(id);
				if(excelObj == null)
				{
					ec.Add(string.Format("Invalid stat detected: {0}. defname {1} not found in {2}.", statType, subKey, typeof(T)));
				}
				// Example: buildingmaxlevel.farm, with farm resolving to ID 12, is stored as
				// buildingmaxlevel.12.
				StatName = string.Format("{0}.{1}", statType, id.ID);
				return excelObj;
			}
		}

		// ProcessStat reads ClientAuthoritative and Enabled and can rewrite StatName, so the
		// GoToTarget assignment below must come after it.
		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

		        //Process Stat
		        var statName = reader.GetString(STAT_NAME, "");
		        ProcessStat(statName, ec.Call(string.Format("stat: [{0}]", statName)));
		        if (ClientAuthoritative)
		        {
			        // Uses the whole stat string, possibly rewritten, as the target ID.
			        GoToTarget = DataID.GetOrCreate(StatName);
		        }
		}

		// Reads the sub-ID back out of the stored stat: tech.42 yields the DataID for 42. An empty
		// stat, a stat without a dot, or a non-numeric second part yields DataID.Invalid. Only the
		// first two parts are examined.
		public DataID ParseStatForResearchCategory()
		{
			if (string.IsNullOrEmpty(StatName))
			{
				return DataID.Invalid;
			}
			string[] components = StatName.Split('.');
			if(components.Length <= 1)
			{
				return DataID.Invalid;
			}

			long subId;
			if(!Int64.TryParse(components[1], out subId))
			{
				return DataID.Invalid;
			}
			return DataID.GetOrCreate(subId);
		}

		// Splits the stored StatName and decodes troopstrained.<class>.<tier>; the private
		// overload gives the failure values.
		public bool ParseStatForTrainingTroopType(out CombatClass troopClass, out int troopIndex)
		{
			return ParseStatForTrainingTroopType(StatName.Split('.'), out troopClass, out troopIndex);
		}

		// Needs at least three parts. The class is matched case-insensitively against CombatClass,
		// and the tier must parse as an int. Any failure, including a parse exception, returns
		// false with Infantry and -1, so callers must check the return value and not rely on the
		// out values. Example: troopstrained.infantry.2 gives Infantry and 2.
		private bool ParseStatForTrainingTroopType(string[] statComponents, out CombatClass troopClass, out int troopIndex)
		{
			if(statComponents.Length <= 2)
			{
				troopClass = CombatClass.Infantry;
				troopIndex = -1;
				return false;
			}
			try
			{
				troopClass = (CombatClass)Enum.Parse(typeof(CombatClass), statComponents[1], true);
				troopIndex = Int32.Parse(statComponents[2]);
				return true;
			}
			catch(Exception)
			{
				troopClass = CombatClass.Infantry;
				troopIndex = -1;
				return false;
			}
		}

		// Accepts eventscore, eventscore.pve, eventscore.pve.<monster>, eventscore.pvp,
		// eventscore.pvp.attacker and eventscore.pvp.defender, and reports anything else. Four or
		// more parts are rejected before the second part is examined.
		private void VerifyEventScoreStat(string[] statComponents, ErrorCollector ec)
		{
			if(statComponents.Length > 3)
			{
				ec.Add("eventscore has too many sub-components");
			}
			else if(statComponents.Length > 1)
			{
				if(statComponents[1] == "pve")
				{
					if(statComponents.Length > 2)
					{
						// Joins the first two parts so ProcessDataIDStat sees a two-part stat and
						// stores eventscore.pve followed by the monster's ID.
						ProcessDataIDStat<MonstersTable, PvEMonsterDef>(new string[] { "eventscore.pve", statComponents[2] }, ec);
					}
				}
				else if(statComponents[1] == "pvp")
				{
					if(statComponents.Length > 2 && statComponents[2] != "attacker" && statComponents[2] != "defender")
					{
						ec.Add("eventscore.pvp: only valid sub-stats are attacker and defender");
					}
				}
				else
				{
					ec.Add(string.Format("invalid eventscore stat {0}", statComponents[1]));
				}
			}
		}

		// Dispatches on the part before the first dot. StatName is set to the raw stat first, so
		// kinds not routed through ProcessDataIDStat keep it unchanged. An empty stat splits into
		// a single empty part and reaches the default case.
		private void ProcessStat(string stat, ErrorCollector ec)
		{
			StatName = stat;
			string[] statComponents = stat.Split('.');
			string type = statComponents[0];
			switch (type)
			{
				case "buildingmaxlevel":
					var building = ProcessDataIDStat<BuildingTable, Building>(statComponents, ec);
					// GoToTarget is set only when the building row was found; a bare
					// buildingmaxlevel leaves it as it was.
					if (building != null)
					{
						GoToTarget = building.DID;
					}
					break;
				case "playerlevel":
					ProcessDataIDStat<ExperienceMetadataTable, ExperienceMetadata>(statComponents, ec);
					break;
				case "tech":
					ProcessDataIDStat<TechCategoryTable, TechCategory>(statComponents, ec);
					break;
				case "gearmaxlevel":
					ProcessDataIDStat<EquipmentSlotTable, EquipmentSlot>(statComponents, ec);
					break;
				case "mapgathered":
					var item = ProcessDataIDStat<ItemTable, Item>(statComponents, ec);
					if (item != null && !item.ItemType.Equals("Currency"))
					{
						ec.Add(string.Format("mapgathered stat must have only currency items. item [{0}] is not a currency.", item.DID.Name));
                                        }
					break;
				case "ruralcount":
					var ruralBuilding = ProcessDataIDStat<BuildingTable, Building>(statComponents, ec);
					if (ruralBuilding != null)
					{
						GoToTarget = ruralBuilding.DID;
						// GoToTarget is set before the bag check, so a building from another bag
						// still becomes the target while the error is reported.
						if (ruralBuilding.PlatformType != ReservedDataID.BuildingBagExternal)
						{
							ec.Add(string.Format("ruralcount stat must have only buildings in the External bag. building [{0}] is in [{1}]", ruralBuilding.DID.Name, ruralBuilding.PlatformType.Name));
						}
					}
					break;

				case "kills":
					break;
				
				case "killshighest": 
					break;

				case "troopstrained":
					{
						// troopstrained and troopstrained.<class> are accepted without further
						// checks; only forms with three or more parts are parsed.
						if(statComponents.Length <= 2)
						{
							break;
						}
						CombatClass classType;
						int tier;
						if(!ParseStatForTrainingTroopType(statComponents, out classType, out tier))
						{
							ec.Add(string.Format("invalid combat class [{0}]", statComponents[1]));
						}
						if(statComponents.Length > 3)
						{
							ec.Add("too many components. must be troopstrained.<class>.<tier> at most.");
						}
						break;
					}
				
				case "troopstrainedbylevel":
					{
						// A bare troopstrainedbylevel is accepted; given a tier, it must parse as
						// an int, and no third part is allowed.
						if(statComponents.Length <= 1)
						{
							break;
						}
						int tier;
						if(!Int32.TryParse(statComponents[1], out tier))
						{
							ec.Add(string.Format("invalid troop trained tier [{0}]", statComponents[1]));
						}
						if(statComponents.Length > 2)
						{
							ec.Add("too many components. must be troopstrainedbylevel.<tier> at most.");
						}
						break;
					}
				
				case "questscompleted":
				case "tech-total":
				case "synthgearmaxqual":
				case "goldincome":
					if (statComponents.Length > 1)
					{
						ec.Add(string.Format("[{0}] doesn't support any subcomponents.", type));
					}
					break;

				case "eventscore":
					VerifyEventScoreStat(statComponents, ec);
					break;

				default:
					// Unknown stats are tolerated on client-authoritative or disabled quests, and
					// the stat name is kept as read.
					if (!ClientAuthoritative && Enabled)
						ec.Add("unrecognized stat");
					break;
			}
		}
	}
}
