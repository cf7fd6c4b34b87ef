/*
 * Pages a ScrollRect along one axis, spreading the content's children evenly over the normalized
 * scroll range from 0 to 1. When a drag ends, the position is rounded to the nearest page index
 * and passed to AnimateToPosition. AnimateToPosition records start and end positions, and
 * LateUpdate interpolates between them each frame until the duration runs out. SetPage and
 * CurrentPosition jump at once instead. Both paths clamp the index to the page count and report it
 * through ChangePage. ChangePage keeps the last page in a field, so a repeated move to the same
 * page raises no event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameClient
{
    /// <summary>
    /// A ScrollRect that rests on pages: each child of the content is one page. After a drag it
    /// snaps to the nearest page; onPageChange is raised with the page (x horizontal, y vertical)
    /// whenever the current page changes.
    /// </summary>
    public class SnapScrollRect : ScrollRect
    {
        [SerializeField]
        private ScrollRectEvent m_OnPageChange = new ScrollRectEvent();

        [SerializeField]
        private float snapDuration = 0.2f;

        /// <summary>
        /// Last page reported. It starts at zero, so a first move to page 0 raises no event.
        /// </summary>
        private Vector2 page = Vector2.zero;

        /// <summary>
        /// Tween state written by AnimateToPosition and read by LateUpdate. A drag, a direct
        /// SetPage, or the end of the tween clears animating.
        /// </summary>
        private bool animating;
        private float animationFrom;
        private float animationTo;
        private float animationTime;
        private float animationDuration;

        public ScrollRectEvent onPageChange
        {
            get { return m_OnPageChange; }
            set { m_OnPageChange = value; }
        }

        private int PageCount
        {
            get { return content != null ? content.childCount : 0; }
        }

        /// <summary>
        /// The current page along the scrolling axis; setting it moves there at once.
        /// </summary>
        public int CurrentPosition
        {
            get { return horizontal ? (int)page.x : (int)page.y; }
            set { SetPage(horizontal ? new Vector2(value, 0) : new Vector2(0, value)); }
        }

        public void SetPage(Vector2 newPage)
        {
            // Cancels any running tween so LateUpdate does not pull the position away from the
            // page set here.
            animating = false;
            int position = ClampPosition(horizontal ? (int)newPage.x : (int)newPage.y);
            SetNormalizedPosition(PositionToNormalized(position));
            ChangePage(position);
        }

        /// <summary>
        /// Scrolls to the page at the given position over the given number of seconds.
        /// </summary>
        public void AnimateToPosition(int position, float duration)
        {
            position = ClampPosition(position);
            if (duration <= 0f)
            {
                CurrentPosition = position;
                return;
            }
            // Clears the ScrollRect's velocity so inertia does not fight the tween.
            StopMovement();
            animationFrom = horizontal ? horizontalNormalizedPosition : verticalNormalizedPosition;
            animationTo = PositionToNormalized(position);
            animationTime = 0f;
            animationDuration = duration;
            animating = true;
            // The page is reported when the tween starts, not when it ends.
            ChangePage(position);
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            animating = false;
            base.OnBeginDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            int count = PageCount;
            // Vertical is flipped so 0 means the first page on both axes. For example, 5 pages at
            // horizontal 0.6 give 0.6 * 4 = 2.4, which rounds to page 2.
            float normalized = horizontal ? horizontalNormalizedPosition : 1f - verticalNormalizedPosition;
            int nearest = count > 1 ? Mathf.RoundToInt(Mathf.Clamp01(normalized) * (count - 1)) : 0;
            AnimateToPosition(nearest, snapDuration);
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (!animating)
            {
                return;
            }
            animationTime += Time.deltaTime;
            float t = animationDuration > 0f ? Mathf.Clamp01(animationTime / animationDuration) : 1f;
            SetNormalizedPosition(Mathf.Lerp(animationFrom, animationTo, t));
            if (t >= 1f)
            {
                animating = false;
            }
        }

        private int ClampPosition(int position)
        {
            // With no children the upper bound is Max(0, -1) = 0, so every position clamps to 0.
            return Mathf.Clamp(position, 0, Mathf.Max(0, PageCount - 1));
        }

        private float PositionToNormalized(int position)
        {
            int count = PageCount;
            // Page 1 of 5 gives 1 / 4 = 0.25, and a single page maps to 0.
            float normalized = count > 1 ? (float)position / (count - 1) : 0f;
            // Vertical position 1 is the top, where the first page is.
            return horizontal ? normalized : 1f - normalized;
        }

        private void SetNormalizedPosition(float value)
        {
            if (horizontal)
            {
                horizontalNormalizedPosition = value;
            }
            else
            {
                verticalNormalizedPosition = value;
            }
        }

        private void ChangePage(int position)
        {
            Vector2 newPage = horizontal ? new Vector2(position, 0) : new Vector2(0, position);
            if (newPage == page)
            {
                return;
            }
            page = newPage;
            onPageChange.Invoke(page);
        }
    }
}
