using GameShared;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// Report of a battle of the local player against a monster (or, as SoPPvECombatMessage, against
    /// a seat of power's garrison).
    /// </summary>
    public class PvECombatMessage : CombatMessage<PvECombatEvent>
    {
        private static string defeatSpriteName = "icon_pve_defeat.png";
        private static string victorySpriteName = "icon_pve_victory.png";

        private CombatData playerCombatData = new CombatData();

        public PvECombatMessage(PvECombatEvent e)
            : base(e)
        {
        }

        public override PanelType PanelType
        {
            get { return PanelType.MessagePveCombat; }
        }

        /// <summary>
        /// The local player's troops in the battle.
        /// </summary>
        public CombatData PlayerCombatData
        {
            get { return playerCombatData; }
            set { SetProperty(ref playerCombatData, value, "PlayerCombatData"); }
        }

        /// <summary>
        /// Drops the cached bags the battle may have changed (the loot's bags and the wounded), so the
        /// next inventory read fetches them again.
        /// </summary>
        public override void TriggerInventoryUpdates()
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            foreach (var list in EventData.Loot.Values)
            {
                foreach (var loot in list)
                {
                    inventoryCache.ExpireBagCache(itemTable.Get(loot.ItemDef).DefaultBag);
                }
            }

            inventoryCache.ExpireBagCache(ReservedDataID.WoundedBag);
        }

        public override void CalculateDetails()
        {
            var combatData = new CombatData();
            var myPlayer = PlayerModel.Current.MyPlayer;
            if (myPlayer != null)
            {
                combatData.PlayerId = myPlayer.PlayerId;
                combatData.Name = myPlayer.name;
                if (EventData.Details.ContainsKey(myPlayer.PlayerId))
                {
                    combatData.CalculateDetails(EventData.Details[myPlayer.PlayerId]);
                }
            }
            PlayerCombatData = combatData;
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
            Subject = "BATTLE_REPORT";

            // The player is always the attacker of a monster.
            IsVictory = EventData.Victory;
            CombatDetails = EventData.Details;

            LocalizationService localization = LocalizationService.Current;
            if (IsVictory)
            {
                Preview = localization.Get("BATTLE_VICTORY", true);
                PreviewIcon = victorySpriteName;
            }
            else
            {
                Preview = localization.Get("BATTLE_DEFEAT", true);
                PreviewIcon = defeatSpriteName;
            }
        }
    }
}
