/*
 * List view of banner colors ordered by SortOrder. Each entry is a BannerColorEntry pointing back
 * at this view, and Color is the single selection that every entry compares itself against.
 */
using GameShared;
using System.Collections.Generic;
using System.Linq;

namespace GameClient
{
    public class BannerColorListView : ListView
    {
        private DataID color;
        private List<BannerColorEntry> colorEntries = new List<BannerColorEntry>();

        public DataID Color
        {
            get { return color; }
            set
            {
                this.SetProperty(ref color, value);
                // Pushes the new selection to every entry. Before Start the list is empty, so
                // nothing updates here yet.
                UpdateIsSelected();
            }
        }

        void Start()
        {
            var table = StaticDataProvider.Get<BannerColorTable>();
            var colors = table.Values.OrderBy(x => x.SortOrder).ToList();

            for (int i = 0; i < colors.Count; i++)
            {
                var entry = new BannerColorEntry();
                entry.ParentListView = this;
                entry.Color = colors[i];

                colorEntries.Add(entry);
                // Each new entry checks itself against Color as already set, so a value assigned
                // before Start is still reflected.
                entry.UpdateIsSelected();
            }

            // Assigned once, after every entry has been created.
            ItemsSource = colorEntries;
        }

        private void UpdateIsSelected()
        {
            foreach (var entry in colorEntries)
            {
                entry.UpdateIsSelected();
            }
        }
    }
}
