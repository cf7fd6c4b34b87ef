/*
 * Names the node type IDs for the Disabled, Enemy, Mine, Friendly and Neutral cases, read from the
 * Main sheet and checked against the node type metadata.
 */
using Newtonsoft.Json;



namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NodeTypeFilter : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField()]
        public DataID Disabled { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        public DataID Enemy { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        public DataID Mine { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        public DataID Friendly { get; private set; }
        [JsonProperty]
        [WorksheetField()]
        public DataID Neutral { get; private set; }

        public override string MainSheet { get { return "Main"; } }

        /// <summary>
        /// Each check adds to the collector instead of throwing, so one pass reports every ID
        /// missing from NodeTypeMetadataTable; Neutral is skipped when left as DataID.Invalid.
        /// </summary>
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            // NodeTypeMetadataTable must already be available from StaticDataProvider when
            // verification runs.
            NodeTypeMetadataTable metadataTable = StaticDataProvider.Get<NodeTypeMetadataTable>();
            if(metadataTable.Get(Enemy) == null)
                ec.Add(string.Format("Enemy [{0}] is not in the nodetypemetadatatable", Enemy.Name));
            if(metadataTable.Get(Mine) == null)
                ec.Add(string.Format("Mine [{0}] is not in the nodetypemetadatatable", Mine.Name));
            if(metadataTable.Get(Friendly) == null)
                ec.Add(string.Format("Friendly [{0}] is not in the nodetypemetadatatable", Friendly.Name));
            if(metadataTable.Get(Disabled) == null)
                ec.Add(string.Format("Disabled [{0}] is not in the nodetypemetadatatable", Disabled.Name));
            //neutral is allowed to be unset
            if(Neutral != DataID.Invalid && metadataTable.Get(Neutral) == null)
                ec.Add(string.Format("Neutral [{0}] is not in the nodetypemetadatatable", Neutral.Name));
        }
    }
}
