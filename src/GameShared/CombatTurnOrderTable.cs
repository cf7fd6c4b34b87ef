/*
 * Imports turn orders for each combat type from the Main worksheet into Order, keyed by the combat
 * type string. Rows are read in sheet order. A row whose CombatType differs from the current group
 * and whose Rounds is positive starts a new group. Every row, including the one that starts a
 * group, adds one turn to the current group. Each finished group is stored as a CombatRoundDef
 * with its round count and turn list, and the last group is stored after the loop. Any failure is
 * rethrown with the sheet name and row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameShared.Combat;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class CombatTurnOrderTable : IWorksheetImporter, ISimpleStaticDataTable
	{
		public enum TurnActor { Undefined, Attacker, Defender, Reaper };

		private const string SHEET = "Main";
		private const string HEADER_COMBAT_TYPE = "CombatType";
		private const string HEADER_ROUNDS = "Rounds";
		private const string HEADER_TURN_ACTOR = "TurnActor";
		private const string HEADER_ATTACK_BUCKET = "AttackBucket";
		private const string HEADER_DEFENSE_BUCKET = "DefenseBucket";

		[JsonObject(MemberSerialization.OptIn)]
		public class CombatRoundDef
		{
			[JsonProperty]
			public int Rounds;

			[JsonProperty]
			public IList<CombatTurnDef> Turns;

			public CombatRoundDef()
			{
			}

			public CombatRoundDef(int rounds, IList<CombatTurnDef> turns)
			{
				this.Rounds = rounds;
				this.Turns = turns;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class CombatTurnDef
		{
			/// <summary>
			/// Include writes the field even when it holds its default value, and
			/// StringEnumConverter writes enum members by name.
			/// </summary>
			[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
			[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
			public TurnActor TurnActor;

			[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
			[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
			public CombatClass AttackBucket;

			[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
			[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
			public CombatClass DefenseBucket;

			public CombatTurnDef()
			{
				// A default-constructed turn is a Reaper turn with default buckets; the importer
				// creates Reaper rows this way.
				TurnActor = TurnActor.Reaper;
			}

			public CombatTurnDef(TurnActor turnActor, CombatClass attackBucket, CombatClass defenseBucket)
			{
				this.TurnActor = turnActor;
				this.AttackBucket = attackBucket;
				this.DefenseBucket = defenseBucket;
			}
		}

		[JsonProperty]
		public IDictionary<string, CombatRoundDef> Order;

		public CombatTurnOrderTable()
		{
			Order = new Dictionary<string, CombatRoundDef>();
		}

		public void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> worksheets, ErrorCollector ec)
		{
			HashSet<string> requiredHeaders = new HashSet<string>()
			{
				HEADER_COMBAT_TYPE,
				HEADER_ROUNDS,
				HEADER_TURN_ACTOR,
				HEADER_ATTACK_BUCKET,
				HEADER_DEFENSE_BUCKET
			};

			var reader = WorksheetReader.Create(worksheets, SHEET, requiredHeaders);

			// These three values describe the group being collected. An empty combatType means no
			// group has started yet.
			string combatType = string.Empty;
			int startRounds = 0;
			IList<CombatTurnDef> turns = new List<CombatTurnDef>();
			try
			{
				while (reader.Advance())
				{
					string newCombatType = reader.GetString(HEADER_COMBAT_TYPE, "");
					int rounds = reader.GetInt(HEADER_ROUNDS, 0);

					// A row with no Rounds (GetInt's default 0) continues the current group even
					// when its CombatType cell differs. For example, rows (A,3), (blank,0), (B,2)
					// give A with two turns and B with one. Turns read before the first group
					// starts are dropped, because no group is stored while combatType is empty.
					if (combatType != newCombatType && rounds > 0)
					{
						if (string.Empty != combatType && startRounds > 0)
						{
							AddObject(combatType, new CombatRoundDef(startRounds, turns));
						}

						combatType = newCombatType;
						startRounds = rounds;
						turns = new List<CombatTurnDef>();
					}

					// The TurnActor name is parsed ignoring case. Buckets are parsed only for
					// non-Reaper rows.
					TurnActor actor = (TurnActor)Enum.Parse(typeof(TurnActor), reader.GetString(HEADER_TURN_ACTOR, ""), true);
					if (TurnActor.Reaper == actor)
					{
						turns.Add(new CombatTurnDef());
					}
					else
					{
						CombatClass attackBucket = (CombatClass)Enum.Parse(typeof(CombatClass), reader.GetString(HEADER_ATTACK_BUCKET, ""), true);
						CombatClass defenseBucket = (CombatClass)Enum.Parse(typeof(CombatClass), reader.GetString(HEADER_DEFENSE_BUCKET, ""), true);
						turns.Add(new CombatTurnDef(actor, attackBucket, defenseBucket));
					}
				}

				// Stores the last group, which no later row triggered.
				if (string.Empty != combatType && startRounds > 0)
				{
					AddObject(combatType, new CombatRoundDef(startRounds, turns));
				}
			}
			catch (Exception e)
			{
				// making a note of which tsv line has a problem
				throw new Exception(String.Format("Sheet {0}, Row {1}\n{2}", reader.SheetName, reader.GetCurrentRowName(), e.Message));
			}
		}

		private void AddObject(String combatType, CombatRoundDef combatRoundDef)
		{
			// Dictionary.Add throws when a combat type appears as two separate groups, and the
			// catch in ImportWorksheets reports it with the row.
			Order.Add(combatType, combatRoundDef);
		}

		#region Verification
		public void Verify(ErrorCollector ec)
		{
		}
		#endregion
		#region ISimpleStaticDataTable
		public IEnumerable<DataID> GetIDs()
		{
			return null;
		}
		#endregion
	}
}
