/*
 * Ties a snap-scrolling pattern picker to SelectedPattern. Page index i selects the i-th
 * background in table enumeration order, with no sorting. Assigning SelectedPattern scrolls to the
 * page of that background.
 */
using GameShared;
using System.Collections.Generic;
using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    public class BannerPatternSelector : NotificationMonoBehaviour
    {
        private SnapScrollRect snapScroll;
        private List<BannerBackground> backgrounds;
        private DataID selectedPattern;
        private Vector2 page = Vector2.zero;

        public DataID SelectedPattern
        {
            get { return selectedPattern; }
            set
            {
                this.SetProperty(ref selectedPattern, value); 

                Select(SelectedPattern);
            }
        }

        void Awake()
        {
            this.snapScroll = GetComponent<SnapScrollRect>();

            var table = StaticDataProvider.Get<BannerBackgroundTable>();

            // Copied into a list so pages can be addressed by index.
            this.backgrounds = new List<BannerBackground>();

            foreach (var background in table.Values)
            {
                this.backgrounds.Add(background);
            }
        }

        public void OnPageSelected(Vector2 page)
        {
            // Truncates x to an index, so 1.9 selects index 1; out-of-range indexes throw from the
            // list indexer.
            Select((int)page.x);
        }

        private void Select(DataID did)
        {
            for (int i = 0; i < this.backgrounds.Count; i++)
            {
                if (this.backgrounds[i].DID == did)
                {
                    this.page.x = i;
                    this.snapScroll.SetPage(this.page);
                }
            }
        }

        private void Select(int index)
        {
            // Goes through the property so the setter both notifies and scrolls to the matching
            // page.
            this.SelectedPattern = this.backgrounds[index].DID;
        }
    }
}
