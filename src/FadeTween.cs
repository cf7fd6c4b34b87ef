/*
 * Fades alpha from its value at Awake toward toAlpha. It uses a CanvasGroup if one is present and
 * otherwise a CanvasRenderer. If neither exists, the component destroys itself in Awake.
 */
using UnityEngine;
using GameClient;

public class FadeTween:AbstractTween {

	public float toAlpha;
	private float from;
	
	private CanvasRenderer canvasRenderer;
	private CanvasGroup canvasGroup;

	protected override void Awake()
	{
		base.Awake();
		canvasGroup = GetComponent<CanvasGroup>();
		if ( canvasGroup != null )
		{
			from = canvasGroup.alpha;
		}
		else
		{
			canvasRenderer = GetComponent<CanvasRenderer>();
			if ( canvasRenderer != null)
			{
				from = canvasRenderer.GetAlpha();
			}
			else
			{
				Destroy(this);
			}
		}
	}

	protected override void UpdateValue()
	{
		// Mathf.Lerp clamps Value, so curve overshoot cannot push alpha past from or toAlpha.
		float newValue = Mathf.Lerp( from, toAlpha, Value );
		if ( canvasGroup != null )
		{
			canvasGroup.alpha = newValue;
		}	
		else if ( canvasRenderer != null )
		{
			canvasRenderer.SetAlpha(newValue);
		}
	}
}
