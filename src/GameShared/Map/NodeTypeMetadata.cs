/*
 * Holds per-node-type UI settings read from the Main worksheet: a radial UI and a panel, both as
 * panel config IDs, plus an ordered list of node actions. After the base field mapping, actions
 * are read from numbered Action columns and parsed into NodeActionType values. Verify checks that
 * any panel IDs given exist in PanelConfigTable.
 */
namespace GameShared.Map {
    using Turbine;
    using System;
    using System.Collections.Generic;
    using Newtonsoft;
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new string[] {
            "{{Action \\d+}}"})]
    public class NodeTypeMetadata : StaticDataObject {
        
        // Header pattern for the numbered Action columns, which matches the extra header declared
        // on the class.
        private const string ACTIONS = "{{Action \\d+}}";
        
        [JsonProperty]
        [WorksheetField("Radial UI")]
        public DataID RadialUI {
            get;
            private set;
        }
        
        [JsonProperty]
        [WorksheetField("Panel")]
        public DataID Panel {
            get;
            private set;
        }
        
        [JsonProperty]
        public System.Collections.Generic.List<NodeActionType> NodeActions {
            get;
            private set;
        }
        
        public override string MainSheet {
            get {
                return "Main";
            }
        }
        
        public override void Verify(ErrorCollector ec) {
            base.Verify(ec);
            PanelConfigTable panelConfigTable = StaticDataProvider.Get<PanelConfigTable>();
            // Both IDs are optional: DataID.Invalid skips the check, and any other value must be
            // in the panel table.
            if ( !(DataID.Invalid.Equals(Panel))) {
                if ((panelConfigTable.Get(Panel) == null)) {
                    ec.Add(string.Format("Invalid panel name [{0}] given", Panel.Name));
                }
            }
            if ( !(DataID.Invalid.Equals(RadialUI))) {
                if ((panelConfigTable.Get(RadialUI) == null)) {
                    ec.Add(string.Format("Invalid Radial UI name [{0}] given", RadialUI.Name));
                }
            }
        }
        
        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec) {
            base.ReadFromExcelWorksheet(reader, ec);
            System.Collections.Generic.List<string> nodeActionsAsStrings = reader.GetCollection(ACTIONS, true);
            // When no collection is returned, NodeActions is left unchanged; otherwise the list
            // keeps the order of the returned values.
            if ((nodeActionsAsStrings != null)) {
                NodeActions = new System.Collections.Generic.List<NodeActionType>(nodeActionsAsStrings.Count);
                for (int i = 0; (i < nodeActionsAsStrings.Count); i = (i + 1)) {
                    // The parse is case-sensitive, and an unknown action name throws.
                    NodeActions.Add(((NodeActionType)(Enum.Parse(typeof(NodeActionType), nodeActionsAsStrings[i]))));
                }
            }
        }
    }
}
