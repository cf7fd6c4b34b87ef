using Newtonsoft.Json;
using System.Linq;

namespace GameShared
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class BoostCenterCategory : StaticDataObject
    {
        public BoostCenterCategory()
        {
        }

        [JsonProperty]
        [WorksheetField]
        public string Name { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Icon { get; private set; }

        [JsonProperty]
        [WorksheetField("Icon Overlay")]
        public string IconOverlay { get; private set; }

        /// <summary>
        /// Heading is used on the boost activation (timer) screen as a
        /// heading for this boost, which might have multiple available boosts.
        /// </summary>
        [JsonProperty]
        [WorksheetField]
        public string Heading { get; private set; }

        [JsonProperty]
        [WorksheetField("SoP Incompatible")]
        public bool SoPIncompatible { get; private set; }

        // How this category is activated: SetBoostTime, ItemBox or HarvestBoost.
        [JsonProperty]
        [WorksheetField("Item Type")]
        public string ItemType { get; private set; }

        // Item gained when activating from this category (ItemBox item types).
        [JsonProperty]
        [WorksheetField("Item Gained DID")]
        public string ItemGainedDID { get; private set; }

        // When an item gained from this category is activated, which slot do we place where the child item will go?
        [JsonProperty]
        [WorksheetField("Temp Item Gained Slot")]
        public int TempItemGainedSlot { get; private set; }

        // Boost gained when activating from this category (SetBoostTime item type).
        [JsonProperty]
        [WorksheetField("Boost Granted DID")]
        public string BoostGrantedDID { get; private set; }

        [WorksheetField("Boost Building")]
        [JsonProperty]
        public string BoostBuilding { get; private set; }

        // Name of the ripcord to fling player to if they use this, this should match the export name
        [WorksheetField]
        [JsonProperty]
        public string Ripcord { get; private set; }

        // Locked string to use when the user doesn't have any available boosts in this catagory
        [WorksheetField("None Available Key")]
        [JsonProperty]
        public string NoneAvailableKey { get; private set; }

        /// <summary>
        /// Read from the "Required Castle Level" column.
        /// </summary>
        [JsonProperty]
        [WorksheetField("Required Castle Level")]
        public int RequiredCastleLevel { get; private set; }

        [JsonProperty]
        [WorksheetField("Hide From Boost Center")]
        public bool HideFromBoostCenter { get; private set; }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            VerifyInternal(ec);
        }

        private void VerifyInternal(ErrorCollector ec)
        {
            // A blank Ripcord is allowed. A non-blank one must match an export name in
            // RipcordTable.
            if (!string.IsNullOrEmpty(this.Ripcord))
            {
                RipcordTable ripcordTable = StaticDataProvider.Get<RipcordTable>();
                // The ripcord is looked up by the DataID made from its name, so spelling and case
                // must match exactly.
                if (!ripcordTable.Contains((long)DataID.GetOrCreate(this.Ripcord)))
                {
                    ec.Add($"Ripcord export name '{this.Ripcord}' does not exist in the RipcordTable. Check spelling or add that ripcord to the RipcordTable.");
                }
            }
            // The comparison is exact and case-sensitive, and a null ItemType fails it too.
            if (this.ItemType != "SetBoostTime" && this.ItemType != "ItemBox" && this.ItemType != "HarvestBoost") { ec.Add("Item Type must be set to SetBoostTime, ItemBox, or HarvestBoost."); }
            // Each item type owns exactly one target field: SetBoostTime needs Boost Granted DID,
            // ItemBox needs Item Gained DID and HarvestBoost needs Boost Building.
            if (this.ItemType == "SetBoostTime" && string.IsNullOrEmpty(BoostGrantedDID)) { ec.Add("SetBoostTime boost categories require a Boost Granted DID."); }
            // A target field filled for the wrong type is also an error, so switching a row's type
            // means clearing its old target.
            if (this.ItemType != "SetBoostTime" && !string.IsNullOrEmpty(BoostGrantedDID)) { ec.Add("Only SetBoostTime boost categories should have a Boost Granted DID."); }
            if (this.ItemType == "ItemBox" && string.IsNullOrEmpty(ItemGainedDID)) { ec.Add("ItemBox boost categories require an Item Granted DID."); }
            if (this.ItemType != "ItemBox" && !string.IsNullOrEmpty(ItemGainedDID)) { ec.Add("Only ItemBox boost categories should have a Item Granted DID."); }
            // 0 means "no slot". Any other value is valid only for ItemBox.
            if (this.ItemType != "ItemBox" && this.TempItemGainedSlot != 0) { ec.Add("Only ItemBox boost categories should have a Temp Item Gained Slot."); }
            if (this.ItemType == "HarvestBoost" && string.IsNullOrEmpty(BoostBuilding)) { ec.Add("HarvestBoost boost categories require a Boost Building."); }
            if (this.ItemType != "HarvestBoost" && !string.IsNullOrEmpty(BoostBuilding)) { ec.Add("Only HarvestBoost boost categories should have a Boost Building."); }
        }
    }
}
