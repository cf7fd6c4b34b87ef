/*
 * Tweens a UI Graphic's color from its color at Awake toward To; Color.Lerp clamps Value, so the
 * result stays between the two colors.
 */
using UnityEngine;
using UnityEngine.UI;
using GameClient;

[RequireComponent(typeof(Graphic))]
public class ColorTween:AbstractTween {

	public Color to							= new Color( 1, 1, 1, 1 );

	public Color To {
		get {return to;}
		set {to = value;}
	}

	private Color from;

	private Graphic graphic;

	protected override void Awake()
	{
		base.Awake();
		
		graphic = GetComponent<Graphic>();
		from = graphic.color;
	}

	protected override void UpdateValue()
	{
		graphic.color = Color.Lerp( from, to, Value );
	}
}
