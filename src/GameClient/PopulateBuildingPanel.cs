/*
 * Fills a snapping scroll list with one PlatformPotentialBuilding per building the selected
 * platform can hold, and keeps CurrentBuilding in step with the visible page. On enable it reads
 * the selected platform from BuildingSelectionService and builds the list of DataIDs. It then
 * creates any missing child elements, assigns them in order and hides surplus children a frame
 * later. The selection can change through a page change in the scroll rect, a press on an entry,
 * the platform focusing a building, or a quest being focused; the last two look the building up by
 * DataID. The event subscriptions made in OnEnable are removed again in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    [RequireComponent(typeof(SnapScrollRect))]
    public class PopulateBuildingPanel : NotificationMonoBehaviour
    {
        /// <summary>
        /// Number of list elements created so far. It only grows, because children are reused
        /// across enables rather than destroyed here.
        /// </summary>
        int count = 0;
        public SnapScrollRect snapScrollRect;

        [SerializeField]
        private GameObject listElement;

        RectTransform content;

        private BuildingTable buildingTable;
        /// <summary>
        /// Entries for the current platform in page order, so index i matches both child i and page
        /// i.
        /// </summary>
        public IList<PlatformPotentialBuilding> potentialBuildings = new List<PlatformPotentialBuilding>();
        private PlatformPotentialBuilding currentBuilding;
        public PlatformPotentialBuilding CurrentBuilding
        {
            get
            {
                return this.currentBuilding;
            }
            private set 
            { 
                // The old entry's flag is cleared before the new one is set, so the previous entry
                // stops showing as current.
                if (this.currentBuilding != null)
                {
                    this.currentBuilding.IsCurrent = false;
                }
                this.SetProperty(ref this.currentBuilding, value, "CurrentBuilding");
                if (this.currentBuilding != null)
                {
                    this.currentBuilding.IsCurrent = true;
                }
            }
        }

        public void Awake()
        {
            this.snapScrollRect = this.GetComponent<SnapScrollRect>();
            this.content = this.snapScrollRect.content;
            this.buildingTable = GameShared.StaticDataProvider.Get<BuildingTable>();
            this.snapScrollRect.onPageChange.AddListener(UpdateSlot);
        }

        protected override void OnDestroy()
        {
            this.snapScrollRect.onPageChange.RemoveListener(UpdateSlot);
            base.OnDestroy();
        }

        private void UpdateSlot(Vector2 pageVector)
        {
            // The page is the horizontal component. A page outside the list, such as page 5 with 3
            // entries, clears the selection.
            int page = (int) pageVector.x;
            if(page >= this.potentialBuildings.Count || page < 0)
            {
                this.CurrentBuilding = null;
                return;
            }
            this.CurrentBuilding = this.potentialBuildings[page];
        }

        Assets.Scripts.Services.City.PlatformBase platformCache = null;

        public void OnEnable()
        {
            var service = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
            if (service.SelectedPlatform != null)
            {
                // The platform is cached so that OnDisable unsubscribes from the same instance
                // even if the service's selection changes in the meantime.
                this.platformCache = service.SelectedPlatform;
                this.platformCache.OnFocusBuilding += PlatformBase_OnFocusBuilding;
            }

            IList<DataID> availableBuildingsForSlotType;
            // With no platform selected the list is empty, and every existing child gets hidden.
            if (this.platformCache == null)
            {
                availableBuildingsForSlotType = new List<DataID>();
            }
            else if (ReservedDataID.BuildingBagFixed.Equals(this.platformCache.PlatformType))
            {
                // A fixed platform offers only its one named building.
                availableBuildingsForSlotType = new List<DataID>();
                availableBuildingsForSlotType.Add(DataID.GetOrCreate((this.platformCache as Assets.Scripts.Services.City.PlatformFixed).BuildingName));
            }
            else
            {
                availableBuildingsForSlotType = this.buildingTable.GetAvailableBuildingsForPlatformType(this.platformCache.PlatformType);
            }

            this.potentialBuildings.Clear();
            // Assigning null clears IsCurrent on the entry that was current before.
            this.CurrentBuilding = null;

            AllocateChildren(availableBuildingsForSlotType.Count);
            SetupChildren(availableBuildingsForSlotType);
            // Children from index Count onward are hidden one frame later. For example, with 5
            // children and 3 buildings, children 3 and 4 are hidden.
            StartCoroutine(DisableChildrenAfter(availableBuildingsForSlotType.Count));

            QuestModel.Current.QuestFocused += QuestModel_QuestFocused;
        }

        private void PlatformBase_OnFocusBuilding(BuildingModelEntry obj)
        {
            // Missing or empty entries leave the current selection unchanged.
            if (obj == null || obj.IsEmpty)
            {
                return;
            }
            this.SetBuilding(obj.BuildingDID);
        }

        private void OnDisable()
        {
            if (this.platformCache != null)
            {
                this.platformCache.OnFocusBuilding -= PlatformBase_OnFocusBuilding;
                this.platformCache = null;
            }
            if (QuestModel.Current != null)
            {
                QuestModel.Current.QuestFocused -= this.QuestModel_QuestFocused;
            }
        }

        private void QuestModel_QuestFocused(ITargetSelector questModel)
        {
            this.SetBuilding(questModel.GetTargetDataID());
        }

        private void AllocateChildren(int buildingCount)
        {
            // Tops up the list to buildingCount. With 4 existing elements and 6 buildings, two are
            // created and named after the template with the suffixes 4 and 5.
            while (this.count < buildingCount)
            {
                GameObject newElement = GameObject.Instantiate<GameObject>(this.listElement);
                newElement.transform.SetParent(this.content, false);
                newElement.name = string.Format("{0}{1}", this.listElement.name, this.count);
                count++;
            }
        }

        private void SetupChildren(IList<DataID> availableBuildingsForSlotType)
        {
            for (int i = 0; i < availableBuildingsForSlotType.Count; i++)
            {
                // Requires AllocateChildren to have run so that child i exists, and requires each
                // child to carry a PlatformPotentialBuilding.
                Transform child = this.content.GetChild(i);
                PlatformPotentialBuilding panel = child.GetComponent<PlatformPotentialBuilding>();
                panel.PotentialBuilding = this.buildingTable.Get(availableBuildingsForSlotType[i]);
                panel.owner = this;
                panel.page = i;
                this.potentialBuildings.Add(panel);
                child.gameObject.SetActive(true);
            }

            if (this.potentialBuildings.Count > 0)
            {
                // The first entry becomes current and the scroll jumps to page 0 without
                // animation.
                this.CurrentBuilding = this.potentialBuildings[0];
                this.snapScrollRect.CurrentPosition = 0;
            }
        }
        
        private System.Collections.IEnumerator DisableChildrenAfter(int lastIndex)
        {
            yield return null;
            for (int i = lastIndex; i < this.content.childCount; ++i)
            {
                this.content.GetChild(i).gameObject.SetActive(false);
            }
        }

        public void SetBuilding(PlatformPotentialBuilding newBuilding, bool animate)
        {
            // An entry not in the list (IndexOf returns -1) leaves the scroll position alone but
            // still becomes current.
            int newIndex = this.potentialBuildings.IndexOf(newBuilding);
            if (newIndex >= 0)
            {
                if(animate)
                {
                    this.snapScrollRect.AnimateToPosition(newIndex, 0.5f);
                }
                else
                {
                    this.snapScrollRect.CurrentPosition = newIndex;
                }
            }
            this.CurrentBuilding = newBuilding;
        }

        public void SetBuilding(DataID buildingID)
        {
            // Linear search by DID. The first match is selected without animation, and an unknown
            // ID changes nothing.
            foreach (var binding in this.potentialBuildings)
            {
                if (binding.PotentialBuilding.DID == buildingID)
                {
                    this.SetBuilding(binding, false);
                    break;
                }
            }
        }
    }
}
