/*
 * Keeps a snap-scrolling color picker and SelectedColor in step. A page change selects the color
 * at that index in the SortOrder-sorted table. Setting SelectedColor scrolls to that color's page.
 * The list is built in Awake, so both paths need Awake to have run.
 */
using GameShared;
using System.Collections.Generic;
using System.Linq;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    public class BannerColorSelector : NotificationMonoBehaviour
    {
        private SnapScrollRect snapScroll;
        private List<BannerColor> colors;
        private DataID selectedColor;
        private Vector2 page = Vector2.zero;

        public DataID SelectedColor
        {
            get { return selectedColor; }
            set
            {
                this.SetProperty(ref selectedColor, value);

                Select(SelectedColor);
            }
        }

        void Awake()
        {
            this.snapScroll = GetComponent<SnapScrollRect>();

            var table = StaticDataProvider.Get<BannerColorTable>();

            this.colors = table.Values.OrderBy(x => x.SortOrder).ToList();
        }

        public void OnPageSelected(Vector2 page)
        {
            // The page's x is truncated to an index, so 2.7 gives 2, and an index outside the list
            // makes the List indexer throw.
            Select((int)page.x);
        }

        private void Select(DataID did)
        {
            // An unknown DID matches nothing and leaves the page where it is.
            for (int i = 0; i < this.colors.Count; i++)
            {
                if (this.colors[i].DID == did)
                {
                    this.page.x = i;
                    this.snapScroll.SetPage(this.page);
                }
            }
        }

        private void Select(int index)
        {
            this.SelectedColor = this.colors[index].DID;
        }
    }
}
