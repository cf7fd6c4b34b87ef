/*
 * List view of banner background patterns in the table's enumeration order. Background is the
 * selection that every BannerPatternEntry compares itself against. Changing it rechecks all
 * entries, and entries built in Start check themselves against the current value as they are
 * added.
 */
using GameShared;
using System.Collections.Generic;

namespace GameClient
{
    public class BannerPatternListView : ListView
    {
        private DataID background;
        private List<BannerPatternEntry> patternEntries = new List<BannerPatternEntry>();


        public DataID Background
        {
            get { return background; }
            set
            {
                this.SetProperty(ref background, value);
                UpdateIsSelected();
            }
        }

        void Start()
        {
            var table = StaticDataProvider.Get<BannerBackgroundTable>();

            foreach (var pattern in table.Values)
            {
                var entry = new BannerPatternEntry();
                entry.ParentListView = this;
                entry.Background = pattern;

                patternEntries.Add(entry);
                entry.UpdateIsSelected();
            }

            // Set once, after all entries have been created.
            ItemsSource = patternEntries;
        }

        private void UpdateIsSelected()
        {
            foreach (var entry in patternEntries)
            {
                entry.UpdateIsSelected();
            }
        }
    }
}
