/*
 * Builds the gather report panel from a GatherMessage. Initialize casts its argument and assigns
 * it to Message, which subscribes to the message's updates and runs Refresh. Refresh looks up the
 * node's localized name and level. It takes the entry for the node's own resource out of the local
 * player's loot and shows it as a resource name and amount, and it exposes the remaining loot as a
 * separate list. It then composes the node label, copies the event's location and ends with the
 * base refresh.
 */
using System;
using GameShared;
using Turbine.Collections;
using Turbine;
using System.Collections.Generic;
using Turbine.ComponentModel;


namespace GameClient
{
    class GatherMessagePanelView : GenericMessagePanelView
    {
        private string nodeTypeLevelFormat;
        private string nodeType;
        private string resourceType;
        private int nodeLevel;
        private long gatheredResourceAmount;
        private NotifyList<LootItem> lootList;
        private bool shouldShowLootList;
        
        /// <summary>
        /// A direct cast is used, so an argument that is not a GatherMessage throws
        /// InvalidCastException.
        /// </summary>
        public override void Initialize(object arg, object panelType)
        {
            this.Message = (GatherMessage)arg;
        }

        public string NodeTypeLevelFormat
        {
            get { return this.nodeTypeLevelFormat; }
            set { this.SetProperty(ref this.nodeTypeLevelFormat, value); }
        }

        /// <summary>
        /// Hides the base Message with a typed view of the same base field; because of the "as"
        /// cast, the getter yields null if that field holds another message type.
        /// </summary>
        public new GatherMessage Message
        {
            get { return this.message as GatherMessage; }
            set
            {
                if (this.SetProperty(ref this.message, value))
                {
                    this.Message.MessageUpdated += Message_MessageUpdated;
                    this.Refresh();
                }
            }
        }
        void Message_MessageUpdated(object sender, EventArgs e)
        {
            this.Refresh();
        }

        
        public string NodeType
        {
            get { return this.nodeType; }
            set { this.SetProperty(ref this.nodeType, value); }
        }
        public string ResourceType
        {
            get { return this.resourceType; }
            set { this.SetProperty(ref this.resourceType, value); }
        }
        public int NodeLevel
        {
            get { return this.nodeLevel; }
            set { this.SetProperty(ref this.nodeLevel, value); }
        }
        public long GatheredResourceAmount
        {
            get { return this.gatheredResourceAmount; }
            set { this.SetProperty(ref this.gatheredResourceAmount, value); }
        }

        /// <summary>
        /// Setting the list also recomputes ShouldShowLootList, so the extra-loot section is hidden
        /// for a null or empty list.
        /// </summary>
        public NotifyList<LootItem> LootList
        {
            get { return this.lootList; }
            set
            {
                SetProperty(ref this.lootList, value);
                ShouldShowLootList = this.LootList != null && this.LootList.Count > 0;
            }
        }

        public bool ShouldShowLootList
        {
            get { return shouldShowLootList; }
            set { this.SetProperty(ref this.shouldShowLootList, value); }
        }

        protected override void Refresh()
        {
            // Without a message, the node and resource fields are cleared and the method returns
            // before the base refresh.
            if (this.Message == null)
            {
                this.NodeLevel = 0;
                this.NodeType = String.Empty;
                this.GatheredResourceAmount = 0;
                this.ResourceType = String.Empty;
                return;
            }

            ResourcesClientDataTable resourcesDataTable = StaticDataProvider.Get<ResourcesClientDataTable>();

            ResourceClientData resourceClientData;
            // When the node type is not in the client table, NodeType keeps its old value and
            // resourceClientData stays null, so the resource lookup below is skipped.
            if (resourcesDataTable.TryGet(this.Message.EventData.GatherNode.NodeType, out resourceClientData))
                this.NodeType = LocalizationService.Current.Get(resourceClientData.FriendlyName);

            this.NodeLevel = this.Message.EventData.GatherNode.NodeLevel;

            // Loot is keyed by player id, and only the local player's share is shown.
            var playerID = PlayerModel.Current.MyPlayer.PlayerId;

            ResourcesSharedDataTable resourcesSharedDataTable = StaticDataProvider.Get<ResourcesSharedDataTable>();
            LootItem lootToRemove = null;
            // When the local player has no entry, or the entry is null, LootList and the resource
            // fields are left as they were.
            if (this.Message.EventData.Loot.ContainsKey(playerID) && this.Message.EventData.Loot[playerID] != null)
            {
                // Copies the list, so removing the resource entry below leaves the event data's
                // own list unchanged.
                List<LootItem> lootFromGather = new List<LootItem>(this.Message.EventData.Loot[playerID]);
                // The node's resource item comes from the shared table through the client entry's
                // DID. With no client entry there is nothing to match, so all loot stays in the
                // list.
                ResourceSharedData resourceSharedData = resourceClientData != null ? resourcesSharedDataTable.Get(resourceClientData.DID) : null;
                // Stops at the first entry whose item is the node's resource. Example: loot of 500
                // of that resource plus 1 other item gives GatheredResourceAmount 500 and a
                // LootList holding only the other item, so ShouldShowLootList is true. With the
                // resource alone, the list is empty and hidden.
                foreach (var loot in lootFromGather)
                {
                    if (resourceSharedData != null && loot.ItemDef == resourceSharedData.ResourceItem)
                    {
                        this.ResourceType = StaticDataProvider.Get<ItemTable>().Get(loot.ItemDef).Name;
                        this.GatheredResourceAmount = loot.Quantity;

                        lootToRemove = loot;
                        break;
                    }
                }
                
                if(lootToRemove != null)
                    lootFromGather.Remove(lootToRemove);
                this.LootList = new NotifyList<LootItem>(lootFromGather);
            }

            // Example: at node level 3 this gives the node name, a space, then the localized level
            // abbreviation followed directly by 3.
            NodeTypeLevelFormat = String.Format("{0} {1}{2}", NodeType, LocalizationService.Current.Get("LEVEL_SHORTENED"), NodeLevel);

            this.Location = this.Message.EventData.Location;

            base.Refresh();
        }
    }
}
