/*
 * A list-view row for one trainable combat unit. The constructor resolves the unit from the troop
 * lookup service by its data ID, stores the row's page index and the shared training manager, then
 * computes the locked flag. IsLocked is true when the unit's required building level is above the
 * level of the currently selected building, and UpdateDrivenProperties recomputes it whenever it
 * is called. Running SetAsCurrentCommand moves the manager's CurrentPosition to this row's page
 * index.
 */
using Turbine.ComponentModel;
using GameClient;
using GameShared;
using GameShared.Combat;

namespace Assets.Scripts.UI.Troop
{
    public class TroopTrainingEntry : NotificationObject, IListViewItem
    {
        private bool isLocked;

        private int scrollViewPage;

        private TroopTrainingManager trainingManager;

        private ListView parentListView;

        private ICommand setAsCurrentCommand;

        public DataID DID { get; set; }

        public ICombatUnit CombatUnit { get; set; }

        public TroopTrainingEntry(DataID DID, int index, TroopTrainingManager manager)
        {
            this.DID = DID;
            // The unit is resolved once here, so assigning DID later does not change CombatUnit.
            this.CombatUnit = Turbine.ServiceProviderExtensions.GetService<TroopLookupService>(Turbine.ServiceProvider.Current).CombatUnits[DID];
            this.scrollViewPage = index;
            this.trainingManager = manager;

            UpdateDrivenProperties();
        }

        public bool IsLocked
        {
            get
            {
                return isLocked;
            }
            set
            {
                SetProperty<bool>(ref isLocked, value, "IsLocked");
            }
        }

        public void UpdateDrivenProperties()
        {
            BuildingSelectionService bss = Turbine.ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(Turbine.ServiceProvider.Current);

            // Strictly greater, so a unit needing level 5 is locked under a level 4 building but
            // unlocked at level 5.
            this.IsLocked = CombatUnit.RequiredBuildingLevel > bss.SelectedBuilding.Level;
        }

        public ListView ParentListView
        {
            get
            {
                return parentListView;
            }
            set
            {
                parentListView = value;
            }
        }

        public ICommand SetAsCurrentCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                if (setAsCurrentCommand == null)
                {
                    setAsCurrentCommand = new RelayCommand((arg) =>
                    {
                        SetAsCurrent();
                    });
                }
                return setAsCurrentCommand;
            }
        }

        private void SetAsCurrent()
        {
            // The page index is the one given at construction.
            this.trainingManager.CurrentPosition = scrollViewPage;
        }
    }   
}
