/*
 * One entry in the building-selection carousel. It holds the building it offers, its page index
 * and a reference to the owning PopulateBuildingPanel, which assigns these fields and sets
 * IsCurrent.
 */
using UnityEngine;
using Turbine.Unity;
using GameShared;

namespace GameClient
{
    public class PlatformPotentialBuilding : NotificationMonoBehaviour
    {
        private Building potentialBuilding;
        public PopulateBuildingPanel owner;
        public int page = 0;

        public Building PotentialBuilding
        {
            get
            {
                return potentialBuilding;
            }
            set
            {
                this.SetProperty(ref potentialBuilding, value, "PotentialBuilding");
            }
        }

        private bool isCurrent;
        public bool IsCurrent
        {
            get { return this.isCurrent; }
            set { this.SetProperty(ref this.isCurrent, value, "IsCurrent"); }
        }

        public void OnPress()
        {
            // A press asks the owner to select this entry with a scroll animation.
            owner.SetBuilding(this, true);
        }
    }
    
}
