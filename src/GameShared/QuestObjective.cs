/*
 * Describes one quest objective read from four worksheet columns whose names the caller passes in.
 * Verify dispatches on the Type text and applies a rule set for Target, Level and Count that
 * depends on the type, adding every violation to the ErrorCollector.
 */
using Newtonsoft.Json;
using System;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class QuestObjective
	{
		#region Properties

		[JsonProperty]
		public string Type { get; private set; }
		
		[JsonProperty]
		public DataID Target { get; private set; }

		[JsonProperty]
		public int Count { get; private set; }

		[JsonProperty]
		public int Level { get; private set; }
		
		#endregion
		
		#region Constructors
		
		public QuestObjective()
		{
			
		}

		/// <summary>
		/// An empty or missing target becomes DataID.Invalid, and a missing count or level reads as
		/// 0.
		/// </summary>
		public QuestObjective(WorksheetReader reader, string TYPE, string TARGET,
			string DESIREDCOUNT, string DESIREDLEVEL)
		{
			Type = reader.GetStringNotNull(TYPE);
			string targetName = reader.GetString(TARGET, "");
			if (string.IsNullOrEmpty(targetName))
			{
				Target = DataID.Invalid;
			}
			else
			{
				Target = DataID.GetOrCreate(targetName);
			}
			Count = reader.GetInt(DESIREDCOUNT, 0);	
			Level = reader.GetInt(DESIREDLEVEL, 0);
		}
		
		#endregion
		
		#region Public methods
		public void Verify(ErrorCollector ec)
		{		
			// Type matching is case-sensitive; any other value, including null, is reported as
			// invalid.
			switch(Type)
			{
				case "Building":
					VerifyBuilding(ec);
					break;
				case "Troop":
					VerifyTroop(ec);
					break;
				case "Monster":
					VerifyMonster(ec);
					break;
				case "Tutorial":
					VerifyTutorial(ec);
					break;
				default:
					ec.Add($"Invalid type {Type} given");
					break;
			}
			
		}
		
		#endregion	
		
		#region Private helpers
		/// <summary>
		/// Building objectives need an existing building, a level above 0 and a count of 0.
		/// Example: level 3 with count 0 passes, but count 1 fails.
		/// </summary>
		private void VerifyBuilding(ErrorCollector ec)
		{
			if(DataID.Invalid == Target)
			{
				ec.Add("Invalid building specified!");
			}
			else
			{
				BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
				if(buildingTable.Get(Target) == null)
				{
					ec.Add(Target.Name + " is not a valid building!");
				}
			}
			
			if(Level <= 0)
			{
				ec.Add(string.Format("Target Building Level must be > 0, but is instead {0}", Level));
			}
			
			if (Count > 0)
			{
				ec.Add("Target Building Count must be 0");
			}
			
		}
		
		/// <summary>
		/// Troop objectives reverse the building rule: they need an existing troop, a level of 0
		/// and a count above 0.
		/// </summary>
		private void VerifyTroop(ErrorCollector ec)
		{
			if(DataID.Invalid == Target)
			{
				ec.Add("Invalid Troop specified!");
			}
			else
			{
				TroopTable troopTable = StaticDataProvider.Get<TroopTable>();
				if(troopTable.Get(Target) == null)
				{
					ec.Add(Target.Name + " is not a valid troop!");
				}
			}
			
			if(Level > 0)
			{
				ec.Add("Target Troop Level must be 0");
			}
			
			if(Count <= 0)
			{
				ec.Add(string.Format("Target Troop Count must be > 0, but is instead {0}", Count));
			}
		}
		
		/// <summary>
		/// Monster objectives must leave the target empty, keep the level at 0 and set a count
		/// above 0.
		/// </summary>
		private void VerifyMonster(ErrorCollector ec)
		{
			if(DataID.Invalid != Target)
			{
				ec.Add("Monster should not be specified, should be empty!");
			}
			
			if(Level > 0)
			{
				ec.Add("Target Monster Level must be 0");
			}
			
			if(Count <= 0)
			{
				ec.Add(string.Format("Target Monster Count must be > 0, but is instead {0}", Count));
			}
		}
		
		/// <summary>
		/// Only the target is checked; Level and Count are not constrained for tutorials.
		/// </summary>
		private void VerifyTutorial(ErrorCollector ec)
		{
			if(DataID.Invalid == Target)
			{
				ec.Add("Invalid Tutorial specified!");
			}
			else
			{
				TutorialSequenceTable tutTable = StaticDataProvider.Get<TutorialSequenceTable>();
				if(tutTable.Get(Target) == null)
				{
					ec.Add(Target.Name + " is not a valid tutorial sequence!");
				}
			}
		}
    }
    #endregion    
}
