using UnityEngine;

namespace GameClient.UI
{
	/// <summary>
	/// Edge insets of a RectTransform inside its parent, worked in the parent's local space; unlike
	/// RectTransform.SetInsetAndSizeFromParentEdge, setting keeps the rect's current anchors.
	/// </summary>
	public static class RectTransformExtensions
	{
		/// <summary>
		/// Distance from the parent's edge to the rect's edge on the same side; positive inside.
		/// </summary>
		public static float GetInsetFromParentEdge(this RectTransform rectTransform, RectTransform parent, RectTransform.Edge edge)
		{
			Rect parentRect = parent.rect;
			Vector2 position = rectTransform.localPosition;
			Rect localRect = rectTransform.rect;

			switch (edge)
			{
				case RectTransform.Edge.Left:
					return (position.x + localRect.xMin) - parentRect.xMin;
				case RectTransform.Edge.Right:
					return parentRect.xMax - (position.x + localRect.xMax);
				case RectTransform.Edge.Top:
					return parentRect.yMax - (position.y + localRect.yMax);
				default:
					return (position.y + localRect.yMin) - parentRect.yMin;
			}
		}

		/// <summary>
		/// Places the rect's edge at the inset from the parent's edge and gives it the size along that
		/// axis, changing only its offsets, not its anchors.
		/// </summary>
		public static void SetInsetAndSizeFromParentEdgeWithCurrentAnchors(this RectTransform rectTransform, RectTransform parent, RectTransform.Edge edge, float inset, float size)
		{
			Rect parentRect = parent.rect;
			bool horizontal = edge == RectTransform.Edge.Left || edge == RectTransform.Edge.Right;
			int axis = horizontal ? 0 : 1;

			float min;
			switch (edge)
			{
				case RectTransform.Edge.Left:
					min = parentRect.xMin + inset;
					break;
				case RectTransform.Edge.Right:
					min = parentRect.xMax - inset - size;
					break;
				case RectTransform.Edge.Top:
					min = parentRect.yMax - inset - size;
					break;
				default:
					min = parentRect.yMin + inset;
					break;
			}
			float max = min + size;

			// Where the anchors sit in the parent, along the axis.
			float parentMin = horizontal ? parentRect.xMin : parentRect.yMin;
			float parentSize = horizontal ? parentRect.width : parentRect.height;
			float anchorMinPosition = parentMin + rectTransform.anchorMin[axis] * parentSize;
			float anchorMaxPosition = parentMin + rectTransform.anchorMax[axis] * parentSize;

			Vector2 offsetMin = rectTransform.offsetMin;
			Vector2 offsetMax = rectTransform.offsetMax;
			offsetMin[axis] = min - anchorMinPosition;
			offsetMax[axis] = max - anchorMaxPosition;
			rectTransform.offsetMin = offsetMin;
			rectTransform.offsetMax = offsetMax;
		}
	}
}
