/*
 * Keeps a snap-scrolling page list and SelectedAvatar in step. Awake caches the avatars in
 * SortOrder, so page index n is the nth avatar. A page selection sets SelectedAvatar by index, and
 * setting SelectedAvatar moves the scroll to that avatar's page by DID.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine;
using UnityEngine.UI;
using UnityEngine.Events;
using Turbine.Logging;
using GameShared;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Turbine.Unity.Bindings;
using Turbine.Bindings;
using Turbine.ComponentModel;

namespace GameClient
{
    public class AvatarSelector : Turbine.Unity.NotificationMonoBehaviour
	{
		private SnapScrollRect snapScroll;
		private UnityEngine.Vector2 page = UnityEngine.Vector2.zero;
		private List<Avatar> avatars;
		private Avatar selectedAvatar;

        public Avatar SelectedAvatar
        {
            get
            {
                return selectedAvatar;
            }
            set
            {
                SetProperty(ref selectedAvatar, value);

                if (SelectedAvatar != null)
                {
                    Select(SelectedAvatar.DID);
                }
            }
        }

		void Awake()
		{
			snapScroll = GetComponent<SnapScrollRect>();
			avatars = StaticDataProvider.Get<AvatarTable>().Values.OrderBy(x => x.SortOrder).ToList();
		}

		public void OnPageSelected(UnityEngine.Vector2 page)
		{
			Select((int)page.x);
		}

        /// <summary>
        /// Scans the cached list for the DID. An unknown DID leaves the page unchanged, and a call
        /// before Awake does nothing. Example: with avatars sorted [A, B, C], selecting C sets
        /// page.x to 2.
        /// </summary>
        void Select(DataID did)
        {
            if (avatars != null)
            {
                for (int i = 0; i < avatars.Count; i++)
                {
                    if (avatars[i].DID == did)
                    {
                        page.x = i;
                        snapScroll.SetPage(page);
                    }
                }
            }
        }

		/// <summary>
		/// The index comes from the page's x value truncated to int, so it must fall within the
		/// cached list.
		/// </summary>
		void Select(int index)
		{
			SelectedAvatar = avatars[index];
		}
	}
}
