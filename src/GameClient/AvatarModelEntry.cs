using Turbine.ComponentModel;
using System.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// One selectable avatar; it mirrors whether it is the manager's SelectedAvatar.
    /// </summary>
    public class AvatarModelEntry : NotificationObject
    {
        private AvatarSelectionManager selectionManager;
        private GameShared.Avatar staticData;
        private ICommand selectCommand;
        private bool selected;

        /// <summary>
        /// Container used to display character entities in the Character panel.
        /// </summary>
        /// <param name="manager">AvatarSelectionManager that this entry belongs to</param>
        public AvatarModelEntry(AvatarSelectionManager manager, GameShared.Avatar staticData)
        {
            selectionManager = manager;
            this.staticData = staticData;
            selectionManager.PropertyChanged += AvatarSelectionManager_PropertyChanged;
        }

        /// <summary>
        /// The manager's event keeps this entry reachable, so this finalizer does not run while the
        /// manager lives.
        /// </summary>
        ~AvatarModelEntry()
        {
            selectionManager.PropertyChanged -= AvatarSelectionManager_PropertyChanged;
        }

        //Static data for the avatar this model entry represents
        public GameShared.Avatar StaticData { get { return staticData; } }

        //Command to select this avatar
        public ICommand SelectCommand
        {
            get
            {
                if (selectCommand == null)
                {
                    // Created lazily once and reused afterwards; the argument is ignored.
                    selectCommand = new RelayCommand((args) =>
                    {
                        //Select this avatar
                        selectionManager.SelectEntry(StaticData);
                    });
                }

                return selectCommand;
            }
        }
            
        //Is this avatar the currently selected avatar
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                SetProperty(ref selected, value);
            }
        }

        private void AvatarSelectionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-evaluated on every manager property change, whatever the property; the comparison
            // is by reference unless Avatar overrides ==.
            Selected = (selectionManager.SelectedAvatar == StaticData);
        }
    }
}
