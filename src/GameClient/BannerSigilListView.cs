/*
 * List view of the sigils a player may pick, keeping only PlayerAllowed rows ordered by SortOrder.
 * Sigil holds the current selection, and setting it makes every BannerSigilEntry recompute
 * IsSelected. Entries created in Start compute theirs as they are added.
 */
using GameShared;
using System.Collections.Generic;
using System.Linq;

namespace GameClient
{
    public class BannerSigilListView : ListView
    {
        private DataID sigil;
        private List<BannerSigilEntry> patternEntries = new List<BannerSigilEntry>();
        
        public DataID Sigil
        {
            get { return sigil; }
            set
            {
                this.SetProperty(ref sigil, value);
                UpdateIsSelected();
            }
        }

        void Start()
        {
            var table = StaticDataProvider.Get<BannerSigilTable>();
            // Rows with PlayerAllowed false never get an entry, so they cannot be chosen from this
            // list.
            var sigils = table.Values.Where(x => x.PlayerAllowed).OrderBy(x => x.SortOrder).ToList();

            for (int i = 0; i < sigils.Count; i++)
            {
                var entry = new BannerSigilEntry();
                entry.ParentListView = this;
                entry.Sigil = sigils[i];

                patternEntries.Add(entry);
                entry.UpdateIsSelected();
            }

            ItemsSource = patternEntries;
        }

        private void UpdateIsSelected()
        {
            foreach(var entry in patternEntries)
            {
                entry.UpdateIsSelected();
            }
        }
    }
}
