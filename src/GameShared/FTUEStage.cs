/*
 * Defines one scripted step of the first-time user experience and the checks its worksheet row
 * must pass. ScriptType and ModeToTrigger are read by hand from extra columns and parsed as enum
 * names, while the remaining fields come through the worksheet attributes. Verify then applies
 * checks chosen by ScriptType: which of the game object name, screen edges, character text, mode
 * or text fields must be valid. Every stage must also have a non-negative Delay.
 */
using System;

using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders("Script Type", "Mode To Trigger")]
    public class FTUEStage : StaticDataObject
    {
        private const string SCRIPTTYPE = "Script Type";
        private const string MODETOTRIGGER = "Mode To Trigger";

        /// <summary>
        /// Edges default to the full 0 to 1 range, so a row without edge columns covers the whole
        /// screen and passes VerifyEdges.
        /// </summary>
        public FTUEStage()
        {
            LeftEdge = 0.0f;
            RightEdge = 1.0f;
            BottomEdge = 0.0f;
            TopEdge = 1.0f;
        }

        [JsonProperty]
        [WorksheetField("Left Edge")]
        public float LeftEdge { get; set; }

        [JsonProperty]
        [WorksheetField("Right Edge")]
        public float RightEdge { get; set; }

        [JsonProperty]
        [WorksheetField("Bottom Edge")]
        public float BottomEdge { get; set; }

        [JsonProperty]
        [WorksheetField("Top Edge")]
        public float TopEdge { get; set; }

        /// <summary>
        /// Has no worksheet attribute; it is filled from the "Script Type" column in
        /// ReadFromExcelWorksheet.
        /// </summary>
        [JsonProperty]
        public FTUEStageType ScriptType { get; set; }

        [JsonProperty]
        [WorksheetField("Delay")]
        public float Delay { get; set; }

        [JsonProperty]
        public FTUEMode ModeToTrigger { get; set; }

        [JsonProperty]
        [WorksheetField("Character Text")]
        public DataID CharacterText { get; set; }

        [JsonProperty]
        [WorksheetField("GameObject Name")]
        public String GameObjectName { get; set; }

        [JsonProperty]
        [WorksheetField("Enabled State")]
        public Boolean EnabledState { get; set; }

        [JsonProperty]
        [WorksheetField("Text")]
        public String Text { get; set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
            // A missing script type is logged and ScriptType keeps its default. A name that is not
            // an FTUEStageType member makes Enum.Parse throw, since it matches names
            // case-sensitively.
            string tempValue = reader.GetString(SCRIPTTYPE, "");
            if (String.IsNullOrEmpty(tempValue))
            {
                ec.Add(String.Format("No scripttype given for {0}", DID.Name));
            }
            else
            {
                ScriptType = (FTUEStageType)System.Enum.Parse(typeof(FTUEStageType), tempValue);
            }

            // Mode To Trigger is optional here; only ModeChange stages require it, through
            // VerifyMode.
            tempValue = reader.GetString(MODETOTRIGGER, "");
            if (!String.IsNullOrEmpty(tempValue))
            {
                ModeToTrigger = (FTUEMode)System.Enum.Parse(typeof(FTUEMode), tempValue);
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            if (Delay < 0) ec.Add("Delay is less than zero, this isn't allowed");

            // Script types not listed here get only the Delay check.
            switch (ScriptType)
            {
                case FTUEStageType.CameraFocus:
                case FTUEStageType.SetEnabledState:
                case FTUEStageType.ButtonPress:
                    VerifyGameObjectName(ec);
                    break;
                case FTUEStageType.CharacterText:
                    VerifyCharacterText(ec);
                    break;
                case FTUEStageType.ModeChange:
                    VerifyMode(ec);
                    break;
                case FTUEStageType.SetAnchors:
                    VerifyGameObjectName(ec);
                    VerifyEdges(ec);
                    break;
                case FTUEStageType.SetScreenHighlight:
                    VerifyEdges(ec);
                    break;
                case FTUEStageType.SetText:
                    VerifyGameObjectName(ec);
                    VerifyText(ec);
                    break;
				case FTUEStageType.PlayVideo:
					VerifyGameObjectName(ec);
					break;
            }
        }

        private void VerifyGameObjectName(ErrorCollector ec)
        {
            if (String.IsNullOrEmpty(GameObjectName))
            {
                ec.Add(String.Format("[{0}] requires a GameObjectName", DID.Name));
            }
        }

        private void VerifyEdges(ErrorCollector ec)
        {
            // Rejects a left or bottom edge below 0 and a top or right edge above 1.
            if (0 > LeftEdge ||
                0 > BottomEdge ||
                1 < TopEdge ||
                1 < RightEdge)
            {
                ec.Add(String.Format("[{0}] Requires Edges must be between 0 and 1", DID.Name));
            }
        }

        private void VerifyCharacterText(ErrorCollector ec)
        {
            CharacterText tempCharText;
            // Looks the ID up in the CharacterTextTable; the error shows the ID's name so the
            // unmatched row can be found.
            if(!StaticDataProvider.Get<CharacterTextTable>().TryGet(CharacterText, out tempCharText))
            {
                ec.Add(String.Format("[{0}] Requires a character text [{1}] in the character text table.", DID.Name, CharacterText.Name));
            }
        }

        private void VerifyText(ErrorCollector ec)
        {
            if (String.IsNullOrEmpty(Text))
            {
                ec.Add(String.Format("[{0}] requires a text entry", DID.Name));
            }
        }

        private void VerifyMode(ErrorCollector ec)
        {
            // FTUEMode.Invalid is the only value rejected, so any other parsed member passes.
            if (ModeToTrigger == FTUEMode.Invalid)
            {
                ec.Add(String.Format("[{0}] requires a valid mode", DID.Name));
            }
        }
    }
}
