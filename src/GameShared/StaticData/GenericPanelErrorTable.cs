/*
 * Extends the base table check by confirming that each row's PanelID exists in the panel config
 * table. It records one error per missing panel and does not stop at the first.
 */
using GameShared.Error;
using Newtonsoft.Json;
using System;

namespace GameShared.StaticData
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GenericPanelErrorTable : StaticDataObjectTable<GenericPanelErrorData>
    {
       
        public override void Verify( ErrorCollector ec )
        {
            base.Verify(ec);
           
            foreach (var genericErrorPanel in this.Objects)
            {
                PanelConfigTable panelConfig = StaticDataProvider.Get<PanelConfigTable>();
                PanelConfig panel;
                if (!panelConfig.TryGet(genericErrorPanel.Value.PanelID, out panel))
                {
                    // The message names both the missing panel id and the DID of the row that
                    // refers to it.
                    ec.Add(String.Format("Panel ID not found in Panel Config Table: {0} for {1}", genericErrorPanel.Value.PanelID, genericErrorPanel.Value.DID));
                }
            }
        }
    }
}
