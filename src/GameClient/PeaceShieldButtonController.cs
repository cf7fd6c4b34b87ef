/*
 * Tracks whether a peace shield boost is active and how long it has left, exposing both as
 * notifying properties, plus a command to use or buy a shield. Start reads the boost model once
 * and then subscribes to its Updated event, and each update re-reads the shield. While a shield is
 * active, Update recalculates RemainingTime at most about once a second and clears the flag once
 * the end time passes. The command can run only while PeaceShieldActive is false, and every change
 * to that flag refreshes it.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Unity;

namespace GameClient
{
    /// <summary>
    /// Some of the UI elements don't react correctly when the boost model update gets sent
    /// this handles that a little bit better.
    /// </summary>
    internal class PeaceShieldButtonController : NotificationMonoBehaviour
    {
        /// <summary>
        /// Starts at MinValue so the first active frame recalculates at once.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;
        private bool peaceShieldActive;
        private TimeSpan remainingTime;
        private ItemModelEntry shieldItem;
        private BoostModelEntry shield;

        public bool PeaceShieldActive
        {
            get
            {
                return peaceShieldActive;
            }
            set
            {
                this.SetProperty(ref peaceShieldActive, value);
                // Tells the command after every set that its state may have changed, so a bound
                // button follows the flag.
                UsePeaceShieldCommand.SafeUpdate();
            }
        }

        public TimeSpan RemainingTime
        {
            get
            {
                return remainingTime;
            }
            set
            {
                this.SetProperty(ref remainingTime, value);
            }
        }

        public ItemModelEntry ShieldItem
        {
            get
            {
                return shieldItem;
            }
            set
            {
                this.SetProperty(ref shieldItem, value);
            }
        }

        private void Start()
        {
            // Reads the state before subscribing so the properties are correct from the first
            // frame, not only after the next boost update.
            BoostModel_Updated();
            BoostModel.Current.Updated += BoostModel_Updated;
        }

        private void Update()
        {
            // only update every second
            if (!PeaceShieldActive)
            {
                return;
            }

            // The throttle uses local DateTime.Now, while the remaining time uses DateTimeService
            // UTC, so the two clocks serve different purposes.
            if ((DateTime.Now - lastUpdate).TotalSeconds <= 1)
            {
                return;
            }

            lastUpdate = DateTime.Now;

            // shield was filled by the last BoostModel_Updated. For example, an end time 90
            // seconds ahead gives 00:01:30, and a negative result turns the shield off.
            RemainingTime = shield.EndTime - DateTimeService.Current.UtcNow;
            if (RemainingTime.TotalSeconds < 0)
            {
                PeaceShieldActive = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Any exception from unsubscribing is swallowed so destruction finishes.
            try
            {
                BoostModel.Current.Updated -= BoostModel_Updated;
            }
            catch
            {
            }
        }

        private void BoostModel_Updated()
        {
            // The TryGet result becomes the flag. When it is false, RemainingTime keeps its last
            // value.
            PeaceShieldActive = BoostModel.Current.TryGetItemOfType(ReservedDataID.BoostPeaceShield, out shield);
            if (!PeaceShieldActive)
            {
                return;
            }

            RemainingTime = shield.EndTime - DateTimeService.Current.UtcNow;
        }

        private ICommand usePeaceShieldCommand;

        public ICommand UsePeaceShieldCommand
        {
            get
            {
                if (usePeaceShieldCommand == null)
                {
                    // Created once on first access and reused, so every binding shares the same
                    // command.
                    usePeaceShieldCommand = new RelayCommand(arg => UsePeaceShield(), arg => CanUsePeaceShield());
                }

                return usePeaceShieldCommand;
            }
        }

        private void UsePeaceShield()
        {
            // try to find an item in the item table that does what we want
            StaticDataObjectTable<Item> itemTable = StaticDataProvider.Get<ItemTable>();
            Item peaceShield = null;

            List<Item> peaceShields = new List<Item>();
            // Throws when the boost model lists no item granting the shield boost.
            if (!BoostModel.Current.TryGetItemsByBoost(ReservedDataID.BoostPeaceShield, out peaceShields))
            {
                throw new Exception("No Peace Shields Found in Item Table");
            }

            // Prefers the first listed item that ItemModel has an entry for. With none, the fixed
            // PeaceShieldItem_8 from the item table is used.
            foreach (Item pShield in peaceShields)
            {
                ItemModelEntry entry;
                if (ItemModel.Current.TryGetItemEntry(pShield.DID, out entry))
                {
                    peaceShield = pShield;
                    break;
                }
            }

            // just fall back to the hardcoded item in the event that we don't have the item
            if (peaceShield == null)
            {
                peaceShield = itemTable.Get((long)ReservedDataID.PeaceShieldItem_8);
            }

            DialogUtils.ItemUseOrPurchaseDialogDeferred(peaceShield, peaceShield.Name, "BUY_AND_USE", "USE");
        }

        private bool CanUsePeaceShield()
        {
            // let the command "handle" the peace shield
            return !PeaceShieldActive;
        }
    }
}
