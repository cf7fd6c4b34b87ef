/*
 * Keeps a snap-scrolling sigil picker in step with SelectedSigil. A page change selects the sigil
 * at that index, and setting SelectedSigil scrolls to its page. Its list holds every sigil sorted
 * by SortOrder, with no PlayerAllowed filter, so its page indexes can differ from
 * BannerSigilListView's positions.
 */
using GameShared;
using System.Collections.Generic;
using System.Linq;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    public class BannerSigilSelector : NotificationMonoBehaviour
    {
        private SnapScrollRect snapScroll;
        private List<BannerSigil> sigils;
        private DataID selectedSigil;
        private Vector2 page = Vector2.zero;

        public DataID SelectedSigil
        {
            get { return selectedSigil; }
            set
            {
                this.SetProperty(ref selectedSigil, value);
                
                Select(SelectedSigil);
            }
        }

        void Awake()
        {
            this.snapScroll = GetComponent<SnapScrollRect>();

            var table = StaticDataProvider.Get<BannerSigilTable>();

            this.sigils = table.Values.OrderBy(x => x.SortOrder).ToList();
        }

        public void OnPageSelected(Vector2 page)
        {
            // x is truncated toward zero to get the list index.
            Select((int)page.x);
        }

        private void Select(DataID did)
        {
            for (int i = 0; i < this.sigils.Count; i++)
            {
                // Each match moves the page, so a DID listed once scrolls exactly once.
                if (this.sigils[i].DID == did)
                {
                    this.page.x = i;
                    this.snapScroll.SetPage(this.page);
                }
            }
        }

        private void Select(int index)
        {
            // Assigning the property raises change notification and scrolls the picker back onto
            // this index.
            this.SelectedSigil = this.sigils[index].DID;
        }
    }
}
