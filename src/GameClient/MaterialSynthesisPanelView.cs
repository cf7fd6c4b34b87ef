using Turbine;
using Turbine.ComponentModel;
using UnityEngine;

namespace GameClient
{
    public class MaterialSynthesisPanelView : PanelView
    {
        private MaterialModelEntry focusItem;
        public RowListView itemListView;

        public PanelView itemDetailView;

        public MaterialModelEntry FocusItem
        {
            get { return this.focusItem; }
            set
            {
                SetProperty(ref this.focusItem, value);
                RefreshSelection();
            }
        }

        public override void WillShow()
        {
            base.WillShow();
            RefreshSelection();
        }

        public void RefreshSelection()
        {
            var index = -1;
            if (this.FocusItem != null)
            {
                // The detail view sits one sibling after the focused material's row. For example,
                // index 5 with 3 per row is row 1, so it becomes sibling 2.
                index = ServiceProvider.Current.GetRequiredService<MaterialModel>().SortedMaterialList.IndexOf(this.FocusItem);
                var row = index / this.itemListView.ItemsPerRow;
                this.itemDetailView.transform.SetSiblingIndex(row + 1);

                //The RowListView Layout rebuilder will rebuild the parent content layout on activate, falling back to the previous index. This is a bad way to ensure that
                //this will recalculate
                this.itemDetailView.gameObject.SetActive(false);
                // Toggling the view off and on forces the layout to use the new sibling index.
                this.itemDetailView.gameObject.SetActive(true);
            }
            else
            {
                this.itemDetailView.gameObject.SetActive(false);
            }
        }
    }
}
