/*
 * Tweens a RectTransform's anchorMin and anchorMax from the anchors it has at Awake toward
 * ToAnchorMin and ToAnchorMax.
 */
using UnityEngine;
using GameClient;

[RequireComponent(typeof(RectTransform))]
public class AnchorTween:AbstractTween {

	public Vector2 ToAnchorMin;
	public Vector2 ToAnchorMax;
	
	private Vector2 FromAnchorMin;
	private Vector2 FromAnchorMax;

	private RectTransform target;

	protected override void Awake()
	{
		base.Awake();
		target = GetComponent<RectTransform>();
		FromAnchorMin = target.anchorMin;
		FromAnchorMax = target.anchorMax;
	}


	protected override void UpdateValue()
	{
		// Vector2.Lerp clamps Value to 0..1, so curve overshoot stops at the Awake anchors or the
		// target anchors.
		target.anchorMin = Vector2.Lerp( FromAnchorMin, ToAnchorMin, Value );
		target.anchorMax = Vector2.Lerp( FromAnchorMax, ToAnchorMax, Value );
	}
}
