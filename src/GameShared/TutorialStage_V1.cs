/*
 * Static data row for one tutorial stage: a command type plus the fields that command uses, such
 * as a target name, an enabled flag, screen-highlight edges, a text key and a number. The command
 * type is read from an extra worksheet header. Verify runs only the checks that fit that command.
 */
using System;
using Turbine.Logging;
using Turbine.Resources;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[] {
		COMMANDTYPE			})]
	public class TutorialStage_V1: StaticDataObject
	{
		// Column header for the command type, read by hand in ReadFromExcelWorksheet because
		// CommandType has no WorksheetField.
		private const string COMMANDTYPE = "Command Type";

		[JsonProperty]
		public TutorialCommandType CommandType { get; set; }

		[JsonProperty]
		[WorksheetField("Name")]
		public string Name { get; set; }

		[JsonProperty]
		[WorksheetField("Enabled State")]
		public bool EnabledState { get; set; }

		[JsonProperty]
		[WorksheetField("Left Edge")]
		public float LeftEdge { get; set; } = 0.0f;

		[JsonProperty]
		[WorksheetField("Right Edge")]
		public float RightEdge { get; set; } = 1.0f;

		[JsonProperty]
		[WorksheetField("Bottom Edge")]
		public float BottomEdge { get; set; } = 0.0f;

		[JsonProperty]
		[WorksheetField("Top Edge")]
		public float TopEdge { get; set; } = 1.0f;

		[JsonProperty]
		[WorksheetField("String Key")]
		public string StringKey { get; set; }

		[JsonProperty]
		[WorksheetField("Number")]
        public int Number { get; set; }

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			var strVal = reader.GetString(COMMANDTYPE, "");
            // A blank command type is reported to ec and leaves CommandType at its default. A name
            // that is not a TutorialCommandType member makes Enum.Parse throw ArgumentException.
            if (string.IsNullOrEmpty(strVal))
			{
				ec.Add((string.Format("No command type given for {0}", DID.Name)));
			}
			else
			{
				CommandType = (TutorialCommandType)Enum.Parse(typeof(TutorialCommandType), strVal);
			}
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			// Command types not listed here get only the base checks. SetText needs both a name
			// and a string key.
			switch(CommandType)
			{
				case TutorialCommandType.CameraFocus:
				case TutorialCommandType.SetEnabledState:
				case TutorialCommandType.ButtonPress:
					VerifyTagName(ec);
					break;
				case TutorialCommandType.SetScreenHighlight:
					VerifyEdges(ec);
					break;
				case TutorialCommandType.SetText:
					VerifyTagName(ec);
					VerifyText(ec);
					break;
			}
		}

		private void VerifyTagName(ErrorCollector ec)
		{
			// Name serves as the game object name that the error text asks for.
			if(string.IsNullOrEmpty(Name))
			{
				ec.Add(string.Format("[{0}] requires a GameObjectName", DID.Name));
			}
		}

		private void VerifyEdges(ErrorCollector ec)
		{
			// Only the lower bounds of left and bottom and the upper bounds of top and right are
			// tested. The defaults 0, 1, 0, 1 pass, while a LeftEdge of -0.1 or a TopEdge of 1.2
			// adds an error.
			if(0.0f > LeftEdge || 0.0f > BottomEdge || 1.0f < TopEdge || 1.0f < RightEdge)
			{
				ec.Add(string.Format("[{0}] Requires Edges must be between 0 and 1", DID.Name));
			}
		}

		private void VerifyText(ErrorCollector ec)
		{
			if(string.IsNullOrEmpty(StringKey))
			{
				ec.Add(string.Format("[{0}] requires a text entry", DID.Name));
			}
		}
	}
}
