/*
 * Returns the scroll view's content to the position it had at Awake whenever the object is enabled
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ResetScrollViewOnEnable : MonoBehaviour {
	ScrollRect scrollRect;
	Vector2 originalPosition = Vector2.zero;

	void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
		// Captured once, so later scrolling is undone on every enable.
		originalPosition = scrollRect.content.anchoredPosition;
	}

	void OnEnable () 
	{
		scrollRect.content.anchoredPosition = originalPosition;
	}

}
