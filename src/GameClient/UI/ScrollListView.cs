/*
 * Virtualized single-axis list on a ScrollRect: only items overlapping the viewport get a
 * ScrollListViewHolder, which the item source fills, and per-index lengths in sizes and
 * cumulativeSizes set each item's inset and the content length. Lengths start as prefab widths or
 * heights; ItemViewSizeMonitor events mark indices whose laid-out view differs, and LateUpdate
 * forces a canvas update and applies them. Source events for added or removed indices and for a
 * replaced list shift the arrays and holders. Scrolling recomputes the visible range from the
 * direction of movement, and holders leaving view go to reusableContainers, hidden with alpha 0
 * rather than destroyed.
 */
using System;
using System.Collections.Generic;
using Turbine.Logging;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameClient.UI
{
	[RequireComponent(typeof(ScrollRect))]
	[Obsolete("Don't use this anymore")]
	public class ScrollListView : 
				UIBehaviour, 
				IInitializePotentialDragHandler
	{
		private Turbine.Logging.ILogger log = LogManager.GetLogger<ScrollListView>();

		/// <summary>
		/// Only the two sides along the scroll axis are used: left and right when horizontal, top
		/// and bottom when vertical.
		/// </summary>
		[SerializeField] private RectOffset padding = new RectOffset();
		[SerializeField] private ScrollListItemViewSource itemSource;

		private ScrollRect scrollRect;
		private RectTransform content;
		private RectTransform viewport;
		/// <summary>
		/// GetReusableContainer hands out a holder that last showed another index only once more
		/// than this many are pooled; below that, new holders are created.
		/// </summary>
		[SerializeField] private int poolSize = 6;
		[SerializeField] private float spacing;
		/// <summary>
		/// Length of each item along the scroll axis, indexed by item; it can be longer than
		/// ItemCount after ResizeSizesArray grows it.
		/// </summary>
		private float[] sizes;
		/// <summary>
		/// Running totals: cumulativeSizes[i] is the sum of sizes[0..i], so sizes 40, 60, 50 give
		/// 40, 100, 150.
		/// </summary>
		private float[] cumulativeSizes;

		/// <summary>
		/// Normalized position applied on enable and when new content is loaded; for a vertical
		/// list, y of 1 is the top.
		/// </summary>
		public Vector2 defaultScrollPosition = new Vector2(0.0f, 1.0f);

		private bool smoothMoveTo;

		/// <summary>
		/// Kept in ascending index order, because ComputeVisibility reads the first and last
		/// entries as the current visible range.
		/// </summary>
		private List<ScrollListViewHolder> visibleItemViews = new List<ScrollListViewHolder>();
		private List<ScrollListViewHolder> reusableContainers = new List<ScrollListViewHolder>();
		Vector2 previousScrollPosition = Vector2.one;
		Vector2 velocity = Vector2.zero;
		Vector2 targetScrollPosition = Vector2.zero;
		/// <summary>
		/// Indices whose view reported a length different from sizes; LateUpdate consumes this set.
		/// </summary>
		private HashSet<int> dirtySizeList = new HashSet<int>();
		/// <summary>
		/// Reused buffer for the viewport's world corners, refilled on every visibility pass.
		/// </summary>
		Vector3[] corners = new Vector3[4];

		private ScrollRect ScrollRect
		{
			get
			{
				if (scrollRect == null)
				{
					scrollRect = GetComponent<ScrollRect>();
				}
				return scrollRect;
			}
		}

		private RectTransform Content
		{
			get
			{
				if (content == null)
				{
					content = ScrollRect.content;
				}
				return content;
			}
		}

		private RectTransform Viewport
		{
			get
			{
				if (viewport == null)
				{
					viewport = ScrollRect.viewport;
				}
				return viewport;
			}
		}

		public ScrollListItemViewSource ItemSource
		{
			get { return itemSource; }
			set
			{
				// The old source gets all its views back and loses these listeners before the
				// field is replaced, so it no longer drives this list.
				if (itemSource != null)
				{
					ClearViews();
					itemSource.OnIndexAdded.RemoveListener(OnIndexAdded);
					ItemSource.OnIndexRemoved.RemoveListener(OnIndexRemoved);
					itemSource.OnAssignedNewSourceList.RemoveListener(OnListSourceChanged);
				}
				// Assigning the same source still clears, re-subscribes and rebuilds, because
				// SetProperty only skips the field write.
				SetProperty(ref itemSource, value);
				if (itemSource != null)
				{
					itemSource.OnIndexAdded.AddListener(OnIndexAdded);
					ItemSource.OnIndexRemoved.AddListener(OnIndexRemoved);
					itemSource.OnAssignedNewSourceList.AddListener(OnListSourceChanged);
					InitializeNewContent();
				}
			}
		}

		public RectOffset Padding
		{
			get { return padding; }
			set
			{
				SetProperty(ref padding, value);
			}
		}

		public float Spacing
		{
			get { return spacing; }
			set
			{
				SetProperty(ref spacing, value);

			}
		}

		private bool IsHorizontal
		{
			get
			{
				return ScrollRect.horizontal;
			}
		}

		private bool IsVertical
		{
			get
			{
				return ScrollRect.vertical;
			}
		}

		private RectTransform.Edge StartEdge
		{
			get
			{
				return IsHorizontal ? RectTransform.Edge.Left : RectTransform.Edge.Top;
			}
		}

		private RectTransform.Edge EndEdge
		{
			get
			{
				return IsHorizontal ? RectTransform.Edge.Right : RectTransform.Edge.Bottom;
			}
		}

		protected override void Start()
		{
			// Scrolling on both axes cannot be laid out by one sizes array, so the component logs
			// an error and removes itself.
			if (IsHorizontal && IsVertical)
			{
				log.Error("Both Horizontal and Vertical scrolling is not supported");
				GameObject.Destroy(this);
				return;
			}

			ScrollRect.onValueChanged.AddListener(OnScroll);

			if (itemSource != null)
			{
				// Listeners are removed before being added so a source already wired by the
				// ItemSource setter is not subscribed twice.
				itemSource.OnAssignedNewSourceList.RemoveListener(OnListSourceChanged);
				itemSource.OnIndexAdded.RemoveListener(OnIndexAdded);
				ItemSource.OnIndexRemoved.RemoveListener(OnIndexRemoved);
				itemSource.OnAssignedNewSourceList.AddListener(OnListSourceChanged);
				itemSource.OnIndexAdded.AddListener(OnIndexAdded);
				ItemSource.OnIndexRemoved.AddListener(OnIndexRemoved);
				InitializeNewContent();
			}
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();

		}

		protected virtual void LateUpdate()
		{
			//Scrollrect's SetNormalizedPosition does a slightly different method of smoothing and causes a feedback loop
			//instead of working around that code its best to just use the base Unity's smooth damp method completely
			//Although parameters are somewhat mismatched so result isn't quite the same as SetNormalizedPosition or SetContentAnchoredPosition
			//the ScrollRect's velocity variable is only set internally but can be brought over
			//thus the duplicated variable which is referenced in SmoothDamp instead
			if(smoothMoveTo)
			{ 
				ScrollRect.normalizedPosition = Vector2.SmoothDamp(ScrollRect.normalizedPosition, targetScrollPosition, ref velocity, ScrollRect.elasticity, Mathf.Infinity, Time.deltaTime);
			}
			


			// ForceUpdateCanvases makes the views' rects current before UpdateDirtySizeRects reads
			// them. A second pass runs only if the first refresh left indices dirty again;
			// anything still dirty after that waits for the next frame.
			if (dirtySizeList.Count > 0)
			{
				log.Trace("Force Canvas Update");

				Canvas.ForceUpdateCanvases();
				UpdateDirtySizeRects();
				RefreshContentSizeAndVisibility();

				if (dirtySizeList.Count > 0)
				{
					UpdateDirtySizeRects();
					RefreshContentSizeAndVisibility();
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// The list jumps to the default position and keeps easing toward it each LateUpdate
			// until a drag begins.
			ScrollRect.normalizedPosition = defaultScrollPosition;
			smoothMoveTo = true;
			targetScrollPosition = defaultScrollPosition;
		}

		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// turn off smooth move to otherwise scroll doesn't work
			smoothMoveTo = false;
		}

		protected void OnScroll(Vector2 position)
		{
			ComputeVisibility(position);
		}

		protected void OnIndexAdded(int index)
		{
			log.Trace("Added index at {0}", index);
			// The sizes array grows in steps of ten, and ResizeSizesArray fills the new slots with
			// prefab lengths.
			if (ItemSource.ItemCount > sizes.Length)
			{
				ResizeSizesArray(sizes.Length + 10);
			}

			// shift sizes
			for (int i = sizes.Length - 1; i > index; i--)
			{
				if (i >= 1)
				{
					sizes[i] = sizes[i - 1];
				}
			}

			// for already visible items shift index values
			for (int i = 0; i < visibleItemViews.Count; i++)
			{
				// Visible holders at or after the insertion point now represent the next item, so
				// their index moves up by one.
				if (visibleItemViews[i].index >= index)
				{
					visibleItemViews[i].index += 1;
				}
			}

			sizes[index] = IsHorizontal ? ItemSource.GetPrefabWidth(index) : ItemSource.GetPrefabHeight(index);

			if(IsVertical)
			{
				//When the list sits at a default position of the bottom edge (y == 0)
				//keep it there after a new item is added
				if(ScrollRect.normalizedPosition.y <= 0 && defaultScrollPosition.y == 0)
				{
					smoothMoveTo = true;
					targetScrollPosition = defaultScrollPosition;
				}
			}

			if (enabled)
			{
				RefreshContentSizeAndVisibility();
			}
			else
			{
				// While disabled, the new index is only recorded; LateUpdate relayouts once the
				// component is enabled again.
				dirtySizeList.Add(index);
			}
		}

		protected void OnIndexRemoved(int index)
		{
			// shift sizes
			for (int i = index; i < sizes.Length - 1; i++)
			{
				sizes[i] = sizes[i + 1];
			}

			// go through visible items
			for (int i = visibleItemViews.Count - 1; i >= 0; i--)
			{
				if (visibleItemViews[i].index > index)
				{
					UnsubscribeToSizeEvents(visibleItemViews[i]);
					visibleItemViews[i].index -= 1;
					visibleItemViews[i].Transform.name = string.Format("[{0}]", visibleItemViews[i].index);
					SubscribeToSizeEvents(visibleItemViews[i]);
				}
				else if (visibleItemViews[i].index == index)
				{
					UnsubscribeToSizeEvents(visibleItemViews[i]);
					visibleItemViews[i].Group.alpha = 0;
					reusableContainers.Add(visibleItemViews[i]);
					visibleItemViews.RemoveAt(i);
				}
			}

			// The content shrinks, and its anchored position is moved by the pivot-weighted change
			// so the visible items do not jump.
			RefreshContentSizeAndMaintainPosition();
		}

		void OnListSourceChanged()
		{
			InitializeNewContent();
		}

		void OnItemViewSizeChanged(int index, Rect rect)
		{
			float size = IsHorizontal ? rect.width : rect.height;
			float deltaSize = sizes[index] - size;
			// Differences above 0.01 mark the index dirty, but UpdateRectSizeForContainer later
			// ignores differences under 0.1.
			if (Mathf.Abs(deltaSize) > 0.01f)
			{
				dirtySizeList.Add(index);
			}
		}

		protected void ScrollToStart()
		{
			if (IsHorizontal)
			{
				ScrollRect.horizontalNormalizedPosition = 0;
			}
			else
			{
				// Normalized vertical position 1 is the top, which is the start of a vertical
				// list.
				ScrollRect.verticalNormalizedPosition = 1;
			}
		}

		protected void ScrollToEnd()
		{
			if (IsHorizontal)
			{
				ScrollRect.horizontalNormalizedPosition = 1;
			}
			else
			{
				ScrollRect.verticalNormalizedPosition = 0;
			}
		}

		protected void ScrollToDefault()
		{
			if (IsHorizontal)
			{
				ScrollRect.horizontalNormalizedPosition = defaultScrollPosition.x;
			}
			else
			{
				ScrollRect.verticalNormalizedPosition = defaultScrollPosition.y;
			}
		}

		void InitializeNewContent()
		{
			// The order matters: clear old views, take prefab lengths, build totals, size the
			// content, then lay out. The previous position is recorded before ScrollToDefault, so
			// ComputeVisibility sees no movement and widens the range from index 0.
			ClearViews();

			if (ItemSource == null)
			{
				return;
			}

			CollectAllViewStartSizes();
			float totalSize = CalculateCumulativeSizes();

			SetContentSize(totalSize);

			previousScrollPosition = ScrollRect.normalizedPosition;
			ScrollToDefault();
			ComputeVisibility();
		}

		void RefreshContentSizeAndMaintainPosition()
		{
			// Example with a vertical list whose content pivot y is 1: a multiplier of -1 means
			// growing by 20 lowers anchoredPosition.y by 20.
			var oldRect = Content.rect;
			RefreshContentSizeAndVisibility();

			var newRect = Content.rect;
			var position = Content.anchoredPosition;

			if (IsHorizontal)
			{
				float offset = (newRect.width - oldRect.width);
				position.x += offset * ContentOffsetMultiplier();
			}
			else
			{
				float offset = (newRect.height - oldRect.height);
				position.y += offset * ContentOffsetMultiplier();
			}
			Content.anchoredPosition = position;
		}

		float ContentOffsetMultiplier()
		{
			// Pivot 0 gives 1, pivot 0.5 gives 0, and pivot 1 gives -1 along the scroll axis.
			return Mathf.Lerp(1,-1, IsHorizontal ? Content.pivot.x : Content.pivot.y);
		}

		void RefreshContentSizeAndVisibility()
		{
			float totalSize = CalculateCumulativeSizes();

			SetContentSize(totalSize);
			ComputeVisibility();

		}

		protected void ClearViews()
		{
			// Every holder, visible or pooled, is returned to the source with its size monitor
			// detached.
			for(int i = 0; i < visibleItemViews.Count; i++)
			{
				UnsubscribeToSizeEvents(visibleItemViews[i]);
				ItemSource.ReturnItemView(visibleItemViews[i]);
			}
			visibleItemViews.Clear();

			for(int i = 0; i < reusableContainers.Count; i++)
			{
				UnsubscribeToSizeEvents(reusableContainers[i]);
				ItemSource.ReturnItemView(reusableContainers[i]);
			}
			reusableContainers.Clear();
		}

		void UpdateDirtySizeRects()
		{
			for (int i = 0; i < visibleItemViews.Count; i++)
			{
				// Only visible holders are measured; dirty indices without a visible view are
				// dropped when the set is cleared.
				if (dirtySizeList.Contains(visibleItemViews[i].index))
				{
					UpdateRectSizeForContainer(visibleItemViews[i]);
				}
			}
			dirtySizeList.Clear();
		}

		void UpdateRectSizeForContainer(ScrollListViewHolder container)
		{
			float size = 0;
			int index = container.index;
			// The holder's current rect is taken as the item's real length along the scroll axis.
			var rect = container.Transform.rect;
			if (IsHorizontal)
			{
				size = rect.width;
			}
			else
			{
				size = rect.height;
			}

			if (index < 0 || index >= sizes.Length)	
			{
				return;
			}

			// The difference is taken before clamping, and the content is moved by difference
			// times ContentOffsetMultiplier. For example, a stored 50 and a measured 80 with top
			// pivot lower y by 30. Running totals are rebuilt by the caller afterwards.
			float sizeDifference = size - sizes[index];
			if (Mathf.Abs(sizeDifference) < 0.1f)
			{
				return;
			}

			if (size <= 0 || float.IsNaN(size))
			{
				// A zero, negative or NaN measurement is stored as 1 so later insets and content
				// length stay finite and positive.
				size = 1.0f;
			}
			sizes[index] = size;

			float offset = ContentOffsetMultiplier();
			var position = Content.anchoredPosition;
			if (IsHorizontal)
			{
				position.x += sizeDifference * offset;
			}
			else
			{
				position.y += sizeDifference * offset;
			}

			Content.anchoredPosition = position;
		}

		protected void ComputeVisibility()
		{
			// Passing the previous position gives zero movement, so the range is only widened:
			// start moves back and end moves forward.
			ComputeVisibility(previousScrollPosition);
		}

		protected void ComputeVisibility(Vector2 position)
		{
			if (ItemSource == null)
			{
				ClearViews();
				return;
			}

			// Direction is 1 when moving toward the end: x grows when horizontal, and y falls when
			// vertical, since 1 is the top.
			int direction = 0;
			float dragVal = 0;
			if (IsHorizontal)
			{
				dragVal = position.x - previousScrollPosition.x;
			}
			else
			{
				dragVal = previousScrollPosition.y - position.y;
			}

			if (dragVal > 0)
			{
				direction = 1;
			}
			else if (dragVal < 0)
			{
				direction = -1;
			}

			previousScrollPosition = position;

			// Viewport corners are converted to content space, measured from the content's left
			// edge and top edge, so vertical offsets are negative downward and are negated into
			// distances.
			Viewport.GetWorldCorners(corners);
			for (int i = 0; i < corners.Length; i++)
			{
				corners[i] = Content.InverseTransformPoint(corners[i]);
				corners[i].x += Content.pivot.x * Content.rect.width;
				corners[i].y -= (1.0f - Content.pivot.y) * Content.rect.height;
			}

			// The viewport spans from start to start + end along the axis, in the same units as
			// GetInsetForIndex.
			float start = IsHorizontal ? corners[0].x : (corners[1].y * -1);
			float firstAppearIndex = start;
			float end = IsHorizontal ? corners[2].x - corners[0].x : corners[1].y - corners[0].y;
			float lastAppearIndex = firstAppearIndex + end;

			int startIndex = 0;
			int endIndex = 0;
			// The search starts from the current visible range, or from 0..0 when nothing is
			// shown.
			if (visibleItemViews.Count > 0)
			{
				startIndex = visibleItemViews[0].index;
				endIndex = visibleItemViews[visibleItemViews.Count - 1].index;
			}

			// Moving forward, start advances past items that end before the viewport and end
			// advances while items end before its far edge. Moving back, both retreat while items
			// begin after those edges. Example with lengths of 100, no spacing, no padding and a
			// viewport covering 0 to 250: end advances 0→1→2, giving items 0 to 2.
			if (direction > 0)
			{
				while(startIndex < ItemSource.ItemCount - 1 && (GetInsetForIndex(startIndex) + sizes[startIndex] < firstAppearIndex))
				{
					startIndex++;
				}
				while (endIndex < ItemSource.ItemCount - 1 && (GetInsetForIndex(endIndex) + sizes[endIndex] < lastAppearIndex))
				{
					endIndex++;
				}
			}
			else if (direction < 0)
			{
				while(startIndex > 0 && (GetInsetForIndex(startIndex) > firstAppearIndex))
				{
					startIndex--;
				}
				while (endIndex > 0 && (GetInsetForIndex(endIndex) > lastAppearIndex))
				{
					endIndex--;
				}
			}
			else
			{
				while(startIndex > 0 && (GetInsetForIndex(startIndex) > firstAppearIndex))
				{
					startIndex--;
				}

				while(endIndex < ItemSource.ItemCount - 1 && (GetInsetForIndex(endIndex) + sizes[endIndex] < lastAppearIndex))
				{
					endIndex++;
				}
			}

			// Holders outside the new range move to the pool; the loop runs backward because of
			// RemoveAt.
			for (int i = visibleItemViews.Count - 1; i >= 0; i--)
			{
				var view = visibleItemViews[i];
				if (view.index > endIndex || view.index < startIndex)
				{
					reusableContainers.Add(view);
					visibleItemViews.RemoveAt(i);
				}
			}

			// Walks the range in step with visibleItemViews: a holder already at that index is
			// kept, and otherwise one is taken from the pool or created and inserted at the
			// current slot.
			int runningIndex = 0;
			for (int index = startIndex; index <= endIndex && index < ItemSource.ItemCount; index++)
			{
				ScrollListViewHolder container = null;
				// collect reusable container
				if (runningIndex >= visibleItemViews.Count)
				{
					container = GetOrCreateContainer(index);
					visibleItemViews.Add(container);
				}
				else if (index < visibleItemViews[runningIndex].index)
				{
					container = GetOrCreateContainer(index);
					visibleItemViews.Insert(runningIndex, container);
				}
				else if (index > visibleItemViews[runningIndex].index)
				{
					container = GetOrCreateContainer(index);
					visibleItemViews.Insert(runningIndex, container);
				}
				else
				{
					container = visibleItemViews[runningIndex];
				}
				runningIndex++;

				// The monitor is detached before the index changes and re-attached afterwards, so
				// size reports carry the new index.
				UnsubscribeToSizeEvents(container);

				container.index = index;
				ItemSource.CreateOrUpdateItemViewForContainer(container, Content);
				container.Transform.name = string.Format("[{0}]", index);
				SubscribeToSizeEvents(container);

				container.Alpha = 1;

				// Same formula as GetInsetForIndex; for example, padding 10, lengths 40 and 60,
				// and spacing 5 place index 2 at 10 + 100 + 10 = 120.
				float anchoredPos = GetStartPadding();
				if (index > 0)
				{
					anchoredPos += (cumulativeSizes[index - 1]) + (index * spacing);
				}
				container.Transform.SetInsetAndSizeFromParentEdgeWithCurrentAnchors(Content, StartEdge, anchoredPos, sizes[index]);
			}

			// Pooled holders stay under the content but are made invisible with alpha 0 and named
			// "[-]".
			for (int i = 0; i < reusableContainers.Count; i++)
			{
				if (reusableContainers[i].Transform != null)
				{
					UnsubscribeToSizeEvents(reusableContainers[i]);
					reusableContainers[i].Alpha = 0;
					reusableContainers[i].Transform.name = "[-]";
				}
			}
		}

		protected ScrollListViewHolder GetReusableContainer(int index)
		{
			ScrollListViewHolder viewContainer = null;
			// A holder that last showed the same index is preferred, so its view needs no new
			// content.
			for (int i = 0; i < reusableContainers.Count; i++)
			{
				if (reusableContainers[i].index == index)
				{
					viewContainer = reusableContainers[i];
					reusableContainers.RemoveAt(i);
					return viewContainer;
				}
			}

			// Otherwise the oldest pooled holder is taken only when the pool exceeds poolSize;
			// null tells GetOrCreateContainer to create a new holder.
			if(reusableContainers.Count > 0 && reusableContainers.Count > poolSize)
			{
				viewContainer = reusableContainers[0];
				reusableContainers.RemoveAt(0);
			}
			return viewContainer;
		}

		protected float GetStartPadding()
		{
			if (IsHorizontal)
			{
				return padding.left;
			}
			return padding.top;
		}

		protected float GetEndPadding()
		{
			if (IsHorizontal)
			{
				return padding.right;
			}
			return padding.bottom;
		}

		protected float GetViewportSize()
		{
			if (IsHorizontal)
			{
				return Viewport.rect.width;
			}
			return Viewport.rect.height;
		}

		protected float GetContentSize()
		{
			if (IsHorizontal)
			{
				return Content.rect.width;
			}
			return Content.rect.height;
		}

		protected void SetContentSize(float cumulativeItemSize)
		{
			// Example: three items totaling 150, paddings 10 and 10, and spacing 5 give 150 + 20 +
			// 10 = 180.
			float newSize = cumulativeItemSize;
			newSize += GetStartPadding() + GetEndPadding();
			if (ItemSource.ItemCount > 0)
			{
				newSize += spacing * (ItemSource.ItemCount - 1);
			}

			// The content keeps its current inset from the viewport's start edge, and only its
			// length changes.
			var insetToEdge = Content.GetInsetFromParentEdge(Viewport, StartEdge);
			Content.SetInsetAndSizeFromParentEdgeWithCurrentAnchors(Viewport, StartEdge, insetToEdge, newSize);
		}

		float GetInsetForIndex(int index)
		{
			// The start edge of an item equals the start padding plus the lengths and spacings of
			// all earlier items.
			float sumSize = GetStartPadding();
			if (index > 0)
			{
				sumSize += cumulativeSizes[index - 1] + (index * spacing);
			}
			return sumSize;
		}

		private void CollectAllViewStartSizes()
		{
			AssureItemSizesArrayCapacity();

			if (IsHorizontal)
			{
				for (int i = 0; i < ItemSource.ItemCount; i++)
				{
					sizes[i] = ItemSource.GetPrefabWidth(i);
				}
			}
			else
			{
				for (int i = 0; i < ItemSource.ItemCount; i++)
				{
					sizes[i] = ItemSource.GetPrefabHeight(i);
				}
			}
		}

		/// <summary>
		/// iterate through all of the items and compute the size (width or height depending on ScrollDirection).
		/// </summary>
		private float CalculateCumulativeSizes()
		{
			AssureItemSizesArrayCapacity();

			float cumulativeSize = 0;
			int index = 0;
			int amount = ItemSource.ItemCount;
			for (int i = 0; i < amount; i++)
			{
				index = i;
				cumulativeSize += sizes[index];//iterate through from 0 and add own size and the one before it
				cumulativeSizes[index] = cumulativeSize;
			}
			// The returned total excludes padding and spacing; SetContentSize adds those.
			return cumulativeSize;
		}

		protected void ResizeSizesArray(int newSize)
		{
			var temp = new float[newSize];
			for (int i = 0; i < temp.Length; i++)
			{
				if (i < sizes.Length)
				{
					temp[i] = sizes[i];
				}
				else
				{
					temp[i] = IsHorizontal ? ItemSource.GetPrefabWidth(i) : ItemSource.GetPrefabHeight(i);
				}
			}
			sizes = temp;
		}

		protected void AssureItemSizesArrayCapacity()
		{
			// Arrays are reallocated without copying when too short and never shrink, so callers
			// must refill sizes after growth.
			if(sizes == null || sizes.Length < ItemSource.ItemCount)
			{
				sizes = new float[ItemSource.ItemCount];
			}

			if(cumulativeSizes == null || cumulativeSizes.Length < ItemSource.ItemCount)
			{
				cumulativeSizes = new float[ItemSource.ItemCount];
			}
		}

		protected void SubscribeToSizeEvents(ScrollListViewHolder container)
		{
			ItemViewSizeMonitor monitor = container.Transform.gameObject.GetOrAddComponent<ItemViewSizeMonitor>();
			// Removing first keeps a monitor from holding this handler twice when a holder is
			// subscribed repeatedly.
			monitor.OnSizeChanged.RemoveListener(OnItemViewSizeChanged);
			monitor.OnSizeChanged.AddListener(OnItemViewSizeChanged);
			monitor.index = container.index;
		}

		protected void UnsubscribeToSizeEvents(ScrollListViewHolder container)
		{
			// A holder whose view transform is gone is skipped.
			if (container.Transform != null)
			{
				ItemViewSizeMonitor monitor = container.Transform.gameObject.GetOrAddComponent<ItemViewSizeMonitor>();
				monitor.OnSizeChanged.RemoveListener(OnItemViewSizeChanged);
			}
		}

		protected ScrollListViewHolder GetOrCreateContainer(int index)
		{
			ScrollListViewHolder container = GetReusableContainer(index);
			if (container == null)
			{
				container = new ScrollListViewHolder();
			}
			return container;
		}

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			// Only skips equal assignments; no change notification is raised.
			if((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
			{
				return;
			}

			currentValue = newValue;
		}
	}
}
