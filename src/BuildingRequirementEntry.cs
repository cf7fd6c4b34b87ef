/*
 * Base row for a building requirement list. It exposes the required building's static data and
 * model entry, whether the requirement is met, a display value, and a go-to-building command.
 * RequiredValue and GoToBuilding are virtual for subclasses to override.
 */
using GameShared;
using Turbine.ComponentModel;
using Turbine;
using GameClient;
using GameClient.UI;



    public class BuildingRequirementEntry : NotificationObject
    {
        protected Building buildingStaticData;
        protected BuildingModelEntry reqModelEntry;
        protected bool isMet;
        protected string requiredValue = string.Empty;
        public virtual string RequiredValue { get { return requiredValue; } set { SetProperty(ref requiredValue, value, "RequiredValue"); } }

        protected bool highlightRow;

        public Building BuildingStaticData
        {
            get { return buildingStaticData; }
            set { SetProperty(ref buildingStaticData, value, "BuildingStaticData"); }
        }

        public BuildingModelEntry ReqModelEntry
        {
            get { return reqModelEntry; }
            set { SetProperty(ref reqModelEntry, value, "ReqModelEntry"); }
        }

        public bool IsMet
        {
            get { return isMet; }
            set { SetProperty(ref isMet, value, "IsMet"); }
        }

        public bool HighlightRow
        {
            get { return highlightRow; }
            set { SetProperty(ref highlightRow, value, "HighlightRow"); }
        }

        protected ICommand goToBuildingCommand;
        public ICommand GoToBuildingCommand
        {
            get
            {
                // The command is created on first read and then reused. It calls the virtual
                // GoToBuilding, which does nothing in this class, so any navigation comes from an
                // override.
                if (goToBuildingCommand == null)
                {
                    goToBuildingCommand = new RelayCommand(arg => GoToBuilding());
                }
                return goToBuildingCommand ;
            }
        }
        protected virtual void GoToBuilding()
        {

        }
}
