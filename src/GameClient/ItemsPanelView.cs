using Turbine.ComponentModel;
using UnityEngine;

namespace GameClient
{
    public class ItemsPanelView : PanelView
    {
        private ItemModelEntry selectedItem;
        public RowListView itemListView;

        public PanelView itemDetailView;

        public ItemModelEntry SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                SetProperty(ref this.selectedItem, value);
                RefreshSelection();
            }
        }

        public void OnEnable()
        {
            // Clearing the model's selection whenever the panel is enabled means the panel opens
            // with no detail row showing.
            ItemModel.Current.SelectItemEntry(null);
        }

        public override void WillShow()
        {
            base.WillShow();
            RefreshSelection();
        }

        public void RefreshSelection()
        {
            var index = -1;
            if (this.SelectedItem != null)
            {
                // The detail view is placed right after the row that holds the item, so it opens
                // beneath that row. For example, index 7 with 4 per row is row 1, so it becomes
                // sibling 2.
                index = ItemModel.Current.SortedItemEntries.IndexOf(this.SelectedItem);
                var row = index / this.itemListView.ItemsPerRow;
                this.itemDetailView.transform.SetSiblingIndex(row + 1);

                //The RowListView Layout rebuilder will rebuild the parent content layout on activate, falling back to the previous index. This is a bad way to ensure that
                //this will recalculate
                this.itemDetailView.gameObject.SetActive(false);
                // Toggling the view off and on makes the row list layout rebuild at the new
                // sibling index.
                this.itemDetailView.gameObject.SetActive(true);
            }
            else
            {
                this.itemDetailView.gameObject.SetActive(false);
            }
        }
    }
}
