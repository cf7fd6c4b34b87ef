/*
 * Represents one material-level row in the material picker. Setting the entry copies its quantity,
 * truncated to int, so bindings see both the entry and the count change.
 */
using Turbine;
using Turbine.Unity;
using Turbine.ComponentModel;
using Turbine.Collections;
using GameClient;
using GameShared;

    public class ForgeCraftingMaterialLevelEntry : NotificationObject
    {
        private MaterialModelEntry materialEntry;
        public MaterialModelEntry MaterialEntry
        {
            get { return materialEntry; }
            set
            {
                SetProperty(ref materialEntry, value);
                // The entry must not be null, because its quantity is read immediately.
                Quantity = (int)MaterialEntry.Quantity;
            }
        }
        
        private int quantity;
        public int Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }
    }
