/*
 * Lays out a virtualized scroll list inside a parent ScrollRect. Only rows whose extent overlaps
 * the viewport get a view, yet the content rect is sized to the sum of all rows so the scrollbar
 * reflects the whole list. Row extents are kept in sizes and their running totals in
 * cumulativeSizes, and each row's position is derived from padding, those totals and spacing. The
 * controller's add, remove and new-list events patch those arrays and rebind views, and scroll
 * events recompute the visible index range. During play the layout pass re-measures the visible
 * rows, resizes the content and positions the rows. Rows that leave view are hidden into a small
 * cache and given back to the controller once the cache overflows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Reflection;

namespace GameClient.UI
{
	public class ScrollListLayoutGroup : HorizontalOrVerticalLayoutGroup, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		public enum Orientation
		{
			Normal,
			Inverted
		}

		private enum State
		{
			New,
			Enabled,
			Added,
			Removed
		}

		/// <summary>
		/// Arrays grow to Count plus this slack but never below MinInternalArraySize, so a Count of
		/// 70 gives 80 slots and a Count of 12 gives 50.
		/// </summary>
		private const int InternalArrayGrowSize = 10;
		private const int MinInternalArraySize = 50;
		private const int CachedContainerSize = 4;
		/// <summary>
		/// CacheContainer returns the oldest cached view to the controller once more than six are
		/// held. GetReusableContainer takes an unmatched holder only when more than four are held,
		/// so a few stay available for exact-index reuse.
		/// </summary>
		private const int MaxCachedContainers = 6;

		public float minimumItemSize = 50f;
		[SerializeField] private FitMode fit;

		/// <summary>
		/// sizes[i] is row i's extent along the scroll axis, at least 1. cumulativeSizes[i] is the
		/// sum of sizes[0..i] without spacing or padding. Both arrays are longer than Count, and
		/// only the first Count entries are kept current.
		/// </summary>
		private float[] sizes;
		private float[] cumulativeSizes;
		private Vector3[] visibleCorners = new Vector3[4];
		/// <summary>
		/// These are the inclusive first and last rows overlapping the viewport, and they also seed
		/// the search hints for the next lookup.
		/// </summary>
		private int visibilityStartIndex;
		private int visibilityEndIndex;

		/// <summary>
		/// The controller event handlers set this value, and OnEnable resets it. SetLayout reads it
		/// to choose which content edge stays fixed when the content is resized.
		/// </summary>
		private State state = State.New;

		[SerializeField] private ScrollListController controller;
		private ScrollRect scrollRect;

		[SerializeField] private Orientation orientation = Orientation.Normal;

		/// <summary>
		/// UpdateVisibility builds the next shown set in secondaryVisibleContainers and then swaps
		/// the two lists, so neither list is reallocated. containerCache holds hidden holders,
		/// oldest first.
		/// </summary>
		private List<ScrollListViewHolder> visibleContainers = new List<ScrollListViewHolder>();
		private List<ScrollListViewHolder> secondaryVisibleContainers = new List<ScrollListViewHolder>();
		private List<ScrollListViewHolder> containerCache = new List<ScrollListViewHolder>();

		public FitMode Fit
		{
			get
			{
				return fit;
			}
		}

		public ScrollListController Controller
		{
			get
			{
				return controller;
			}

			// The setter moves all three event subscriptions from the old controller to the new
			// one. LayoutGroup.SetProperty assigns the value and marks layout dirty only when it
			// differs.
			set
			{
				if (controller != null)
				{
					controller.OnIndexAdded.RemoveListener(OnIndexAdded);
					Controller.OnIndexRemoved.RemoveListener(OnIndexRemoved);
					controller.OnAssignedNewList.RemoveListener(OnListSourceChanged);
				}
				SetProperty(ref controller, value);

				if (controller != null)
				{
					controller.OnIndexAdded.AddListener(OnIndexAdded);
					Controller.OnIndexRemoved.AddListener(OnIndexRemoved);
					controller.OnAssignedNewList.AddListener(OnListSourceChanged);
				}
			}
		}

		private ScrollRect ScrollRect
		{
			get
			{
				if (scrollRect == null)
				{
					scrollRect = GetComponentInParent<ScrollRect>();
				}
				return scrollRect;
			}
		}

		private RectTransform Content
		{
			get
			{
				return ScrollRect.content;
			}
		}

		private RectTransform Viewport
		{
			get
			{
				return ScrollRect.viewport;
			}
		}

		private bool IsVertical
		{
			get
			{
				return ScrollRect.vertical;
			}
		}

		/// <summary>
		/// Axis is 1 for vertical and 0 for horizontal, matching RectTransform.Axis and the Vector2
		/// component indexes used throughout.
		/// </summary>
		private int Axis
		{
			get
			{
				return IsVertical ? 1 : 0;
			}
		}

		private RectTransform.Edge StartEdge
		{
			get
			{
				if (IsVertical)
				{
					return RectTransform.Edge.Top;
				}
				else
				{
					return RectTransform.Edge.Left;
				}
			}
		}

		private RectTransform.Edge EndEdge
		{
			get
			{
				if (IsVertical)
				{
					return RectTransform.Edge.Bottom;
				}
				else
				{
					return RectTransform.Edge.Right;
				}
			}
		}

		/// <summary>
		/// LastIndex is -1 when there is no controller or the list is empty.
		/// </summary>
		private int LastIndex
		{
			get
			{
				if (Controller != null)
				{
					return Controller.Count - 1;
				}
				else
				{
					return -1;
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			if (ScrollRect != null)
			{
				ScrollRect.onValueChanged.AddListener(OnScroll);
			}
		}

		/// <summary>
		/// Listeners are removed before being added because UnityEvent accepts duplicates, so
		/// re-enabling would otherwise register each handler twice.
		/// </summary>
		protected override void OnEnable()
		{
			state = State.Enabled;
			base.OnEnable();
			if (controller != null)
			{
				controller.OnIndexAdded.RemoveListener(OnIndexAdded);
				controller.OnIndexRemoved.RemoveListener(OnIndexRemoved);
				controller.OnAssignedNewList.RemoveListener(OnListSourceChanged);
				controller.OnIndexAdded.AddListener(OnIndexAdded);
				controller.OnIndexRemoved.AddListener(OnIndexRemoved);
				controller.OnAssignedNewList.AddListener(OnListSourceChanged);
			}
		}

		/// <summary>
		/// Both subscriptions are dropped so the controller and the ScrollRect no longer call into
		/// a destroyed component.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (controller != null)
			{
				controller.OnIndexAdded.RemoveListener(OnIndexAdded);
				controller.OnIndexRemoved.RemoveListener(OnIndexRemoved);
				controller.OnAssignedNewList.RemoveListener(OnListSourceChanged);
			}
			if (ScrollRect != null)
			{
				ScrollRect.onValueChanged.RemoveListener(OnScroll);
			}
		}

		/// <summary>
		/// Viewport corners come back in GetWorldCorners order (bottom-left, top-left, top-right,
		/// bottom-right) and are converted into content-local space. GetVisibleIndexes depends on
		/// that order.
		/// </summary>
		protected void GetVisibleContentCorners(Vector3[] corners)
		{
			Viewport.GetWorldCorners(corners);
			for (int i = 0; i < corners.Length; i++)
			{
				corners[i] = Content.InverseTransformPoint(corners[i]);
			}
		}

		/// <summary>
		/// Rebuilds both arrays for the whole list. Rows with a shown view use its measured size
		/// and the others use the controller's estimate, each clamped to at least 1. For example,
		/// sizes 40, 60 and 30 give cumulative totals 40, 100 and 130.
		/// </summary>
		protected void GetAllChildSizes()
		{
			float height = 0f;
			AssureArraySizes();
			for (int i = 0; i < Controller.Count; i++)
			{
				RectTransform child = GetChildRectTransform(i);
				if (child == null)
				{
					sizes[i] = Mathf.Max((IsVertical) ? Controller.GetEstimatedHeight(i) : Controller.GetEstimatedWidth(i), 1f);
				}
				else
				{
					sizes[i] = Mathf.Max(child.sizeDelta[Axis], 1f);
				}
				height += sizes[i];
				cumulativeSizes[i] = height;
			}
		}

		/// <summary>
		/// Re-measures only the shown rows through GetTransformSize, which can also resize them. It
		/// records the lowest row whose size changed and rebuilds the running totals from there.
		/// For example, row 2 growing from 30 to 50 adds 20 to cumulativeSizes[2] and every later
		/// entry. It returns false when no shown row changed.
		/// </summary>
		protected bool GetDirtySizes()
		{
			int oldestIndex = int.MaxValue;
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				ScrollListViewHolder visibleContainer = visibleContainers[i];
				float previousSize = Mathf.Max(GetTransformSize(visibleContainer.Transform), 1f);
				if (previousSize != sizes[visibleContainer.index])
				{
					sizes[visibleContainer.index] = previousSize;
					oldestIndex = Mathf.Min(visibleContainer.index, oldestIndex);
				}
			}

			for (int i = oldestIndex; i < Controller.Count; i++)
			{
				float previousHeight = 0f;
				if (i > 0)
				{
					previousHeight = cumulativeSizes[i - 1];
				}
				cumulativeSizes[i] = previousHeight + sizes[i];
			}

			return !(oldestIndex == int.MaxValue);
		}

		/// <summary>
		/// In Unconstrained mode the row is tracked but not driven, and it is only enlarged when
		/// smaller than minimumItemSize. Otherwise the axis size delta is driven and set to the
		/// row's min or preferred layout size, never below minimumItemSize. The method returns the
		/// resulting sizeDelta on the axis.
		/// </summary>
		protected float GetTransformSize(RectTransform rectTransform)
		{
			if (fit == FitMode.Unconstrained)
			{
				m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
				if (rectTransform.sizeDelta[Axis] < minimumItemSize)
				{
					rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)Axis, minimumItemSize);
				}
				return rectTransform.sizeDelta[Axis];
			}

			m_Tracker.Add(this, rectTransform, Axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY);
			if (fit == FitMode.MinSize)
			{
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)Axis, Mathf.Max(LayoutUtility.GetMinSize(rectTransform, Axis), minimumItemSize));
			}
			else if (fit == FitMode.PreferredSize)
			{
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)Axis, Mathf.Max(LayoutUtility.GetPreferredSize(rectTransform, Axis), minimumItemSize));
			}
			return rectTransform.sizeDelta[Axis];
		}

		/// <summary>
		/// Null means the row has no shown view, so callers fall back to an estimate.
		/// </summary>
		protected RectTransform GetChildRectTransform(int index)
		{
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				if (visibleContainers[i].index == index)
				{
					return visibleContainers[i].Transform;
				}
			}
			return null;
		}

		protected void OffsetContent(float delta)
		{
			Vector2 anchoredPosition = Content.anchoredPosition;
			anchoredPosition[Axis] += delta;
			Content.anchoredPosition = anchoredPosition;
		}

		/// <summary>
		/// Reads the input module's private pointer table. For the first pointer dragging this
		/// ScrollRect, it resets the press position, delta, dragging flag and scroll delta, so the
		/// drag continues from the pointer's current spot after the content jumps. Any exception is
		/// logged rather than thrown.
		/// </summary>
		private void ForceSetPointerEventDistanceToZero()
		{
			// Unity team briefly removed the ability to access the Pointer Event hash. We had to use reflection to get it back.
			try
			{
				if (EventSystem.current == null)
				{
					return;
				}

				PointerInputModule inputModule = EventSystem.current.currentInputModule as PointerInputModule;

				if (inputModule == null)
				{
					return;
				}

				Dictionary<int, PointerEventData> hash = inputModule.GetType().GetField("m_PointerData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(inputModule) as Dictionary<int, PointerEventData>;
				foreach (PointerEventData ped in hash.Values)
				{
					if (ped.pointerDrag == ScrollRect.gameObject)
					{
						ped.pressPosition = ped.position;
						ped.delta = Vector2.zero;
						ped.pointerPressRaycast = ped.pointerCurrentRaycast;
						ped.dragging = false;
						ped.scrollDelta = Vector2.zero;
						break;
					}
				}
			}
			catch ( Exception e)
			{
				Debug.LogError("Time to update my dirty reflection. Unity may have broken my event system hack.");
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Normal orientation pins the start edge (top or left) and Inverted pins the end edge.
		/// </summary>
		protected void SetContentSize(float cumulativeItemSize, bool maintainPosition = false)
		{
			SetContentSize(cumulativeItemSize, (orientation == Orientation.Normal) ? StartEdge : EndEdge, maintainPosition);
		}

		/// <summary>
		/// With maintainPosition, the content shifts by the size change weighted by pivot: Lerp
		/// gives +1 at pivot 0, -1 at pivot 1 and 0 at pivot 0.5. For example, growing by 100 with
		/// pivot 1 offsets the content by -100.
		/// </summary>
		protected void SetContentSize(float cumulativeItemSize, RectTransform.Edge anchorEdge, bool maintainPosition = false)
		{
			Rect oldRect = Content.rect;
			SetContentSize(cumulativeItemSize, (orientation == Orientation.Normal) ? StartEdge : EndEdge);

			if (maintainPosition)
			{
				Rect newRect = Content.rect;
				float sizeDirection = Mathf.Lerp(1f, -1f, Content.pivot[Axis]);
				float sizeOffset = (newRect.size[Axis] - oldRect.size[Axis]);
				OffsetContent(sizeOffset * sizeDirection);
			}
		}

		/// <summary>
		/// The total is both paddings, plus spacing between each adjacent pair, plus the row sum.
		/// For example, paddings of 10 and 10 with three rows, spacing 5 and rows totalling 130
		/// give 160. The current inset at anchorEdge is reapplied, so that edge stays put while the
		/// opposite one moves.
		/// </summary>
		protected void SetContentSize(float cumulativeItemSize, RectTransform.Edge anchorEdge)
		{
			float combinedSize = 0f;
			combinedSize += GetStartPadding() + GetEndPadding();
			if (Controller.Count > 0)
			{
				combinedSize += spacing * (Controller.Count - 1);
			}
			combinedSize += cumulativeItemSize;
			float insetFromParentEdge = Content.GetInsetFromParentEdge(Viewport, anchorEdge);
			Content.SetInsetAndSizeFromParentEdge(anchorEdge, insetFromParentEdge, combinedSize);
		}

		/// <summary>
		/// Vertical lists read the top-left y as the start and the bottom-left y as the end, since
		/// rows run downward. Horizontal lists read the left x and the right x. The incoming values
		/// serve as walk hints.
		/// </summary>
		protected void GetVisibleIndexes(ref int startIndex, ref int endIndex)
		{
			float visibleStartPosition = (IsVertical) ? visibleCorners[1].y : visibleCorners[0].x;
			float visibleEndPosition = (IsVertical) ? visibleCorners[0].y : visibleCorners[2].x;
			startIndex = GetIndexAtPosition(startIndex, visibleStartPosition);
			endIndex = GetIndexAtPosition(endIndex, visibleEndPosition);
		}

		/// <summary>
		/// Walks one row at a time from the clamped hint toward the row whose span contains
		/// position, so a near hint costs few steps. Each span includes the following spacing, or
		/// the end padding for the last row. A position beyond either end returns the first or last
		/// row, and an empty list returns 0.
		/// </summary>
		protected int GetIndexAtPosition(int hintIndex, float position)
		{
			if (Controller.Count <= 0 || hintIndex < 0)
			{
				hintIndex = 0;
			}
			if (hintIndex > LastIndex)
			{
				hintIndex = Mathf.Max(LastIndex, 0);
			}

			int index = hintIndex;
			int safetyCounter = 0;
			// Walking from the hint is capped at one step per row (and never below 50), which is
			// enough to reach any row in one pass.
			int safetyMax = Mathf.Max(Controller.Count + 1, MinInternalArraySize);

			while (index >= 0 && index < Controller.Count && safetyCounter < safetyMax)
			{
				safetyCounter += 1;

				float indexBeginPosition = 0f;
				float indexEndPosition = 0f;
				float heightPadding = 0f;
				if (index != LastIndex)
				{
					heightPadding = spacing;
				}
				else
				{
					heightPadding = GetEndPadding();
				}

				if (IsVertical)
				{
					// For example, with content height 500 and pivot y 1 the top sits at 0. A row
					// with inset 110 then begins at -110 and, with size 40 and spacing 5, ends at
					// -155.
					indexBeginPosition = Content.sizeDelta[1] * (1f - Content.pivot.y) + GetInsetForIndex(index) * -1;
					indexEndPosition = indexBeginPosition - (sizes[index] + heightPadding);
				}
				else
				{
					indexBeginPosition = GetInsetForIndex(index) - Content.sizeDelta[0] * Content.pivot.x;
					indexEndPosition = indexBeginPosition + (sizes[index] + heightPadding);
				}

				int nextHint = index;
				if (IsVertical && position > indexBeginPosition)
				{
					nextHint = index - 1;
				}
				else if (!IsVertical && position < indexBeginPosition)
				{
					nextHint = index - 1;
				}
				else if (IsVertical && position < indexEndPosition)
				{
					nextHint = index + 1;
				}
				else if (!IsVertical && position > indexEndPosition)
				{
					nextHint = index + 1;
				}
				else
				{
					return index;
				}

				if (nextHint < 0 || nextHint > LastIndex)
				{
					return index;
				}
				else
				{
					index = nextHint;
				}
			}

			if (safetyCounter >= safetyMax)
			{
				Debug.LogError("Looped too many times!");
			}

			return index;
		}

		/// <summary>
		/// The inset is the start padding plus all earlier rows plus one spacing per earlier row.
		/// For example, padding 10, cumulativeSizes[1] of 100 and spacing 5 put row 2 at 120.
		/// </summary>
		private float GetInsetForIndex(int index)
		{
			float insetFromParentEdge = GetStartPadding();
			if (index > 0)
			{
				insetFromParentEdge += cumulativeSizes[index - 1] + (index * spacing);
			}
			return insetFromParentEdge;
		}

		protected float GetStartPadding()
		{
			if (IsVertical)
			{
				return padding.top;
			}
			else
			{
				return padding.left;
			}
		}

		protected float GetEndPadding()
		{
			if (IsVertical)
			{
				return padding.bottom;
			}
			else
			{
				return padding.right;
			}
		}

		/// <summary>
		/// Views are rebound and a layout is requested only when the visible range moves. Scrolling
		/// within the same rows therefore costs just the index lookup.
		/// </summary>
		protected void SetDirtyIfVisibilityChanged()
		{
			GetVisibleContentCorners(visibleCorners);
			int startIndex = visibilityStartIndex;
			int endIndex = visibilityEndIndex;
			GetVisibleIndexes(ref startIndex, ref endIndex);
			if (startIndex != visibilityStartIndex || endIndex != visibilityEndIndex)
			{
				visibilityStartIndex = startIndex;
				visibilityEndIndex = endIndex;
				UpdateVisibility();
				SetDirty();
			}
		}

		/// <summary>
		/// Hides every shown view into the cache, resets the range to 0..0 and shrinks the content
		/// to padding only.
		/// </summary>
		protected void ClearViews()
		{
			visibilityStartIndex = 0;
			visibilityEndIndex = 0;
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				CacheContainer(visibleContainers[i]);
			}
			visibleContainers.Clear();
			SetContentSize(0, false);
		}

		/// <summary>
		/// Keeps the view already showing each index in range. Otherwise it takes a cached holder,
		/// preferring an exact index match. If the controller rejects that holder's view for the
		/// new index, the view goes back to the controller, and a fresh one is requested when none
		/// remains. The view is then made visible and bound to its model. Views that no row claims
		/// are cached at the end.
		/// </summary>
		protected void UpdateVisibility()
		{
			secondaryVisibleContainers.Clear();

			for (int i = visibilityStartIndex; i <= visibilityEndIndex && Controller.Count > 0; i++)
			{
				ScrollListViewHolder viewHolder = null;

				for (int j = 0; j < visibleContainers.Count; j++)
				{
					if (visibleContainers[j].index == i)
					{
						viewHolder = visibleContainers[j];
						visibleContainers.RemoveAt(j);
						break;
					}
				}

				if (viewHolder == null)
				{
					viewHolder = GetReusableContainer(i);
					if (viewHolder == null)
					{
						viewHolder = new ScrollListViewHolder();
					}
					viewHolder.index = i;
					if (viewHolder.Transform != null && !Controller.IsViewValidForIndex(viewHolder.Transform, viewHolder.index))
					{
						Controller.ReturnView(viewHolder.Transform);
						viewHolder.Transform = null;
					}
					if (viewHolder.Transform == null)
					{
						viewHolder.Transform = Controller.GetViewForIndex(viewHolder.index);
					}

					viewHolder.Alpha = 1f;
					viewHolder.Group.blocksRaycasts = true;

					// "[+]" here and "[-]" in CacheContainer mark shown and hidden views by name.
					viewHolder.Transform.name = "[+]";
					Controller.UpdateViewWithModel(viewHolder.Transform, viewHolder.index);
				}
				secondaryVisibleContainers.Add(viewHolder);
			}

			for (int i = 0; i < visibleContainers.Count; i++)
			{
				CacheContainer(visibleContainers[i]);
			}
			visibleContainers.Clear();

			List<ScrollListViewHolder> temp = visibleContainers;
			visibleContainers = secondaryVisibleContainers;
			secondaryVisibleContainers = temp;
		}

		/// <summary>
		/// Hiding uses CanvasGroup alpha and raycast blocking rather than deactivating the
		/// GameObject.
		/// </summary>
		private void CacheContainer(ScrollListViewHolder container)
		{
			container.Alpha = 0f;
			container.Group.blocksRaycasts = false;
			containerCache.Add(container);
			if (container.Transform != null)
			{
				container.Transform.name = "[-]";
			}
			while (containerCache.Count > MaxCachedContainers)
			{
				Controller.ReturnView(containerCache[0].Transform);
				containerCache.RemoveAt(0);
			}
		}

		/// <summary>
		/// Places each shown view at its computed inset from the start edge and gives it its
		/// recorded size along the axis.
		/// </summary>
		private void SetVisibleChildrenAlongAxis()
		{
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				ScrollListViewHolder viewHolder = visibleContainers[i];
				int index = viewHolder.index;
				viewHolder.Transform.SetInsetAndSizeFromParentEdge(StartEdge, GetInsetForIndex(index), sizes[index]);
			}
		}

		/// <summary>
		/// When any shown row changed size, the content is resized. After an add or remove it stays
		/// anchored at the end edge in Normal orientation, or the start edge in Inverted. Otherwise
		/// it follows orientation, and the pointer drag state is then reset. Rows are repositioned
		/// on every pass either way.
		/// </summary>
		private void SetLayout()
		{
			if (GetDirtySizes())
			{
				if (Controller.Count > 0)
				{
					switch (state)
					{
						case State.Added:
							SetContentSize(cumulativeSizes[LastIndex], (orientation == Orientation.Normal) ? EndEdge : StartEdge);
							break;
						case State.Removed:
							SetContentSize(cumulativeSizes[LastIndex], (orientation == Orientation.Normal) ? EndEdge : StartEdge);
							break;
						default:
							SetContentSize(cumulativeSizes[LastIndex], false);
							break;
					}
				}
				else
				{
					SetContentSize(0, false);
				}
				ForceSetPointerEventDistanceToZero();
			}
			SetVisibleChildrenAlongAxis();
		}

		/// <summary>
		/// Starts over for a new list. With no views shown yet, every row uses its estimated size.
		/// The content is then sized, the visible range is found from index 0, and views are bound.
		/// </summary>
		protected void OnListSourceChanged()
		{
			ClearViews();
			state = State.New;
			if (Controller.Count == 0)
			{
				return;
			}
			GetAllChildSizes();
			SetContentSize(cumulativeSizes[LastIndex], false);
			GetVisibleContentCorners(visibleCorners);
			GetVisibleIndexes(ref visibilityStartIndex, ref visibilityEndIndex);
			UpdateVisibility();
			SetDirty();
		}

		/// <summary>
		/// Shifts sizes right from the insertion point and bumps shown views at or after it. It
		/// estimates the new row and rebuilds totals from index. GetDirtySizes then re-measures
		/// shown rows before the content and range are refreshed. For example, inserting at 2 moves
		/// the old row 2 size into slot 3.
		/// </summary>
		protected void OnIndexAdded(int index)
		{
			AssureArraySizes();
			state = State.Added;
			
			// The shift runs from the array's end, so the whole tail moves, not only the first
			// Count entries.
			for (int i = sizes.Length - 1; i > index && i >= 1; i--)
			{
				sizes[i] = sizes[i - 1];
			}
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				if (visibleContainers[i].index >= index)
				{
					visibleContainers[i].index++;
				}
			}

			sizes[index] = (IsVertical) ? Controller.GetEstimatedHeight(index) : Controller.GetEstimatedWidth(index);
			for (int i = index; i < Controller.Count; i++)
			{
				if (i == 0)
				{
					cumulativeSizes[i] = sizes[i];
				}
				else
				{
					cumulativeSizes[i] = cumulativeSizes[i - 1] + sizes[i];
				}
			}
			GetDirtySizes();
			SetContentSize(cumulativeSizes[LastIndex], StartEdge);
			GetVisibleIndexes(ref visibilityStartIndex, ref visibilityEndIndex);
			UpdateVisibility();
			SetDirty();
		}

		/// <summary>
		/// Shifts sizes left over the removed row and rebuilds totals from index. It decrements
		/// later shown views and caches the removed row's view with index -1, so it matches no real
		/// row in GetReusableContainer. The content is resized keeping its visual position.
		/// </summary>
		protected void OnIndexRemoved(int index)
		{
			AssureArraySizes();
			state = State.Removed;
			for (int i = index; i < Controller.Count; i++)
			{
				sizes[i] = sizes[i + 1];
			}
			for (int i = index; i < Controller.Count; i++)
			{
				float previousHeight = 0f;
				if (i > 0)
				{
					previousHeight = cumulativeSizes[i - 1];
				}
				cumulativeSizes[i] = previousHeight + sizes[i];
			}
			ScrollListViewHolder viewHolder = null;
			for (int i = 0; i < visibleContainers.Count; i++)
			{
				if (visibleContainers[i].index == index)
				{
					viewHolder = visibleContainers[i];
				}
				if (visibleContainers[i].index > index)
				{
					visibleContainers[i].index--;
				}
			}
			if (viewHolder != null)
			{
				viewHolder.index = -1;
				visibleContainers.Remove(viewHolder);
				CacheContainer(viewHolder);
			}
			GetVisibleIndexes(ref visibilityStartIndex, ref visibilityEndIndex);
			UpdateVisibility();
			GetDirtySizes();
			if (Controller.Count > 0)
			{
				SetContentSize(cumulativeSizes[LastIndex], true);
			}
			else
			{
				SetContentSize(0f, false);
			}
			SetDirty();
		}

		protected void OnScroll(Vector2 position)
		{
			SetDirtyIfVisibilityChanged();
		}

		/// <summary>
		/// Allocates both arrays on first use and grows them, copying old values, when Count
		/// exceeds their length. They never shrink.
		/// </summary>
		protected void AssureArraySizes()
		{
			if (sizes == null)
			{
				sizes = new float[Mathf.Max(Controller.Count + InternalArrayGrowSize, MinInternalArraySize)];
			}
			else if (sizes.Length < controller.Count)
			{
				float[] temp = sizes;
				sizes = new float[Mathf.Max(controller.Count + InternalArrayGrowSize, MinInternalArraySize)];
				temp.CopyTo(sizes, 0);
			}

			if (cumulativeSizes == null)
			{
				cumulativeSizes = new float[Mathf.Max(Controller.Count + InternalArrayGrowSize, MinInternalArraySize)];
			}

			else if (cumulativeSizes.Length < controller.Count)
			{
				float[] temp = cumulativeSizes;
				cumulativeSizes = new float[Mathf.Max(controller.Count + InternalArrayGrowSize, MinInternalArraySize)];
				temp.CopyTo(cumulativeSizes, 0);
			}
		}

		/// <summary>
		/// A holder last used for the same index is preferred, because its view may only need
		/// rebinding. Otherwise the oldest holder is taken only when more than CachedContainerSize
		/// are cached, and null tells the caller to create a new holder.
		/// </summary>
		protected ScrollListViewHolder GetReusableContainer(int index)
		{
			ScrollListViewHolder container = null;

			for (int i = 0; i < containerCache.Count; i++)
			{
				if (containerCache[i].index == index)
				{
					container = containerCache[i];
					containerCache.RemoveAt(i);
					return container;
				}
			}

			if (containerCache.Count > 0 && containerCache.Count > CachedContainerSize)
			{
				container = containerCache[0];
				containerCache.RemoveAt(0);
			}
			return container;
		}

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, IsVertical);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, IsVertical);
		}

		/// <summary>
		/// The tracker is cleared here, so driven properties are registered afresh each pass. In
		/// play mode the scroll axis goes through SetLayout, while edit mode uses self-fitting plus
		/// base child layout. The cross axis always uses base layout.
		/// </summary>
		public override void SetLayoutHorizontal()
		{
			m_Tracker.Clear();
			if (!IsVertical && Application.isPlaying)
			{
				SetLayout();
			}
			else if (!IsVertical && !Application.isPlaying)
			{
				HandleSelfFittingAlongAxis(0);
				SetChildrenAlongAxis(0, IsVertical);
			}
			else
			{
				SetChildrenAlongAxis(0, IsVertical);
			}
		}

		public override void SetLayoutVertical()
		{
			if (IsVertical && Application.isPlaying)
			{
				SetLayout();
			}
			else if (IsVertical && !Application.isPlaying)
			{
				HandleSelfFittingAlongAxis(1);
				SetChildrenAlongAxis(1, IsVertical);
			}
			else
			{
				SetChildrenAlongAxis(1, IsVertical);
			}
		}

		/// <summary>
		/// Unconstrained only registers Content with the tracker. Other modes drive the axis size
		/// delta and set this object's RectTransform to Content's min or preferred layout size.
		/// </summary>
		protected void HandleSelfFittingAlongAxis(int axis)
		{

			if (fit == FitMode.Unconstrained)
			{
				// Keep a reference to the tracked transform, but don't control its properties:
				m_Tracker.Add(this, Content, DrivenTransformProperties.None);
				return;
			}

			m_Tracker.Add(this, Content, ((axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY)));

			// Set size to min or preferred size
			if (fit == FitMode.MinSize)
			{
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetMinSize(Content, axis));
			}
			else
			{
				rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(Content, axis));
			}
		}
	}

	/// <summary>
	/// Pairs a row index with its view. The CanvasGroup is fetched or added lazily and cleared
	/// whenever Transform is reassigned, so Group follows the current view.
	/// </summary>
	[Serializable]
	public class ScrollListViewHolder
	{
		CanvasGroup canvasGroup;
		RectTransform transform;

		public int index;

		public CanvasGroup Group {
			get
			{
				if (canvasGroup == null)
				{
					canvasGroup = transform.gameObject.GetOrAddComponent<CanvasGroup>();
				}
				return canvasGroup;
			}
			private set
			{
				canvasGroup = value;
			}
		}

		public float Alpha {
			get
			{
				return Group.alpha;
			}
			set
			{
				Group.alpha = value;
			}
		}

		public RectTransform Transform {
			get
			{
				return transform;
			}
			set
			{
				transform = value;
				Group = null;
			}
		}
	}
}
