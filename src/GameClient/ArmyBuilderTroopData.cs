/*
 * Represents one selectable troop row in the army builder, holding the troop entry, the chosen
 * Quantity and the march's shared remaining room in MaxAvailable. Quantity is always clamped
 * between 0 and the entry's Count, and setting a new entry trims Quantity if the count dropped.
 * Increment is enabled only while MaxAvailable is positive, and its state is refreshed whenever
 * Quantity or MaxAvailable changes.
 */
using System;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using UnityEngine;

namespace GameClient
{
    public class ArmyBuilderTroopData : NotificationObject
    {
        private TroopEntry troopEntry;
        private ICommand incrementCommand;
        private ICommand decrementCommand;
        private int quantity;
        private int maxAvailable;

        public TroopEntry TroopEntry
        {
            get { return troopEntry; }
            set { SetProperty(ref troopEntry, value, nameof(TroopEntry), OnTroopEntrySet); }
        }

        public ICommand IncrementCommand
        {
            get
            {
                if (incrementCommand == null)
                {
                    incrementCommand = new RelayCommand(arg => this.IncrementQuantity(), arg => CanIncrementQuantity());
                }

                return incrementCommand;
            }
        }

        public ICommand DecrementCommand
        {
            get
            {
                if (decrementCommand == null)
                {
                    // Has no CanExecute check; a decrement at 0 is absorbed by the clamp in
                    // Quantity.
                    decrementCommand = new RelayCommand(arg => this.DecrementQuantity());
                }

                return decrementCommand;
            }
        }

        private void IncrementQuantity()
        {
            Quantity++;
        }

        private bool CanIncrementQuantity()
        {
            // MaxAvailable is the march's remaining room, so an enabled increment can still be
            // capped by the entry's Count.
            return MaxAvailable > 0;
        }

        private void DecrementQuantity()
        {
            Quantity--;
        }

        private void OnTroopEntrySet(TroopEntry arg1, TroopEntry arg2)
        {
            if (arg2 != null)
            {
                // Example: if the count falls from 40 to 25 while 30 are selected, Quantity
                // becomes 25.
                if (quantity > arg2.Count)
                {
                    Quantity = arg2.Count;
                }
            }
            else
            {
                // Without an entry no troops can be selected, so the quantity resets to 0.
                Quantity = 0;
            }
        }

        public int Quantity
        {
            get { return quantity; }
            set
            {
                // With a Count of 40, setting 55 stores 40 and setting -1 stores 0. Without an
                // entry, every value becomes 0.
                int fixedValue = Mathf.Clamp(value, 0, troopEntry != null ? troopEntry.Count : 0);
                SetProperty(ref quantity, fixedValue, nameof(Quantity));
                this.IncrementCommand.SafeUpdate();
            }
        }

        public int MaxAvailable
        {
            get { return maxAvailable; }
            set
            {
                SetProperty(ref maxAvailable, value, nameof(MaxAvailable));
                // The increment button's enabled state depends on this value, so it is
                // re-evaluated here.
                this.IncrementCommand.SafeUpdate();
            }
        }
    }
}
