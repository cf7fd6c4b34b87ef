/*
 * Holds the bindable state of a combat report panel on top of the generic message panel: a result
 * label and its colour, the loot list, and whether the report concerns a seat of power together
 * with that seat's metadata. Each property stores its value through SetProperty for bound UI, and
 * nothing in this type sets them itself.
 */
using System;
using GameShared;
using Turbine.Collections;
using Turbine;
using UnityEngine;

namespace GameClient
{
    public class CombatMessagePanelView : GenericMessagePanelView
    {
        protected NotifyList<LootItem> lootList;

        private bool isSoP;
        private SeatOfPowerMetadata seatDef;

        /// <summary>
        /// Starts white, and ResultText starts empty, so bound UI has a value before any result is
        /// assigned.
        /// </summary>
        private Color resultColor = Color.white;
        public Color ResultColor
        {
            get { return this.resultColor; }
            set { this.SetProperty(ref this.resultColor, value); }
        }

        private string resultText = String.Empty;
        public string ResultText
        {
            get { return this.resultText; }
            set { this.SetProperty(ref this.resultText, value); }
        }

        public NotifyList<LootItem> LootList
        {
            get { return this.lootList; }
            set { this.SetProperty(ref this.lootList, value); }
        }

        public bool IsSoP
        {
            get { return this.isSoP; }
            set { this.SetProperty(ref this.isSoP, value); }
        }

        public SeatOfPowerMetadata SeatDef
        {
            get { return this.seatDef; }
            set { this.SetProperty(ref this.seatDef, value); }
        }
    }
}
