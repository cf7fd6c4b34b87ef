using UnityEngine;
using System;
using System.Linq;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Assets.Scripts.Services.City;


namespace GameClient
{
    // moved here from the city contoller.

    /// <summary>
    /// The City Contoller handles the currently selected building in the city view, moved from there so that it could be accessed in all views
    /// </summary>
    [Service]
    public class BuildingSelectionService : NotificationObject
    {
        /// <summary>
        /// Only changed through the SelectedPlatform setter, which keeps the highlight and events
        /// in step.
        /// </summary>
        private PlatformBase m_selectedPlatform = null;

        public static BuildingSelectionService Current
        {
            get { return Turbine.ServiceProvider.Current.GetService<BuildingSelectionService>(); }
        }

        public bool enabled = true; // turn off the ability to select a building - used for when we are placing an unplaced building
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        // this is used when adding additional days in the rural area, this allows us to select just a town hall instead of any.
        private DataID restrictedSelection = DataID.Invalid;
        public DataID RestrictedSelection
        {
            get { return restrictedSelection; }
            set { restrictedSelection = value; }
        }

        public DataID SelectedPlatformType 
        { 
            get 
            {
                if (null == SelectedPlatform)
                {
                    return DataID.Invalid;
                }

                return SelectedPlatform.PlatformType;                    
            }
        }

        /// <summary>
        /// -1 means that nothing is selected or that the selection is not a slotted platform.
        /// </summary>
        public long SelectedPlatformSlot 
        { 
            get 
            {
                if (null == SelectedBuildablePlatform)
                {
                    return -1;
                }

                return SelectedBuildablePlatform.PlatformID;                    
            }
        }

        public BuildingModelEntry SelectedBuilding
        {
            get
            {
                if (null == SelectedPlatform)
                {
                    // Returns the Empty entry instead of null, so callers can read members without
                    // a null check.
                    return BuildingModelEntry.Empty;
                }
                else
                {
                    return SelectedPlatform.BuildingEntry;
                }
            }
        }

        public PlatformBase SelectedPlatform
        {
            get { return m_selectedPlatform; }
            set
            {
                // Clearing an empty selection does nothing and raises no events.
                if (SelectedPlatform == null && value == null) return;
                // While disabled, a new selection is rejected but clearing is still allowed.
                if (!Enabled && value != null) return;
                // A platform that has a building but no loaded prefab cannot be selected yet.
                if (value != null && value.BuildingEntry.BuildingDID != DataID.Invalid && value.BuildingEntry.BuildingPrefab == null) return;
                // With a restriction set, only a building of that DID can be selected; null still
                // clears.
                if (RestrictedSelection != DataID.Invalid && value != null && RestrictedSelection != value.BuildingEntry.BuildingDID) return;

                if (null != SelectedPlatform) // Clean up the highlight on the previously selected building
                {
                    SpriteHighlight selectedHighlight = SelectedPlatform.GetComponentInChildren<SpriteHighlight>();
                    if (null != selectedHighlight)
                    {
                        selectedHighlight.IsSelected = false;
                        selectedHighlight.enabled = false;
                    }
                }

                // Selecting the same platform again first raises a change to null, then sets it
                // back, so listeners see it as a fresh selection.
                if (SelectedPlatform == value)
                {
                    SetProperty(ref m_selectedPlatform, null, "SelectedPlatform");
                    RaisePropertyChanged("SelectedBuilding");
                }

                SetProperty(ref m_selectedPlatform, value, "SelectedPlatform");
                RaisePropertyChanged("SelectedBuilding");

                if (null != SelectedPlatform)
                {
                    SpriteHighlight selectedHighlight = SelectedPlatform.GetComponentInChildren<SpriteHighlight>();
                    if (null != selectedHighlight)
                    {
                        selectedHighlight.IsSelected = true;
                        selectedHighlight.enabled = true;
                    }
                }
                
                // SelectionChanged fires on every change that gets past the guards, including a
                // clear, with null passed in.
                if (null != SelectionChanged)
                {
                    SelectionChanged(SelectedPlatform);
                }
            }
        }

        public event Action<PlatformBase> SelectionChanged;

        public PlatformSlotted SelectedBuildablePlatform
        {
            get
            {
                return SelectedPlatform as PlatformSlotted;
            }
        }

        /// <summary>
        /// Clears the slot that is currently being selected
        /// </summary>
        public void ClearSelection()
        {
            SelectedPlatform = null;
        }
    }
}
