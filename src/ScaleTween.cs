/*
 * Scales localScale from its value at Awake toward To; with the default To of zero, a full pass
 * shrinks the object to nothing.
 */
using UnityEngine;
using GameClient;

public class ScaleTween:AbstractTween {

	private Vector3 from;
	[SerializeField]protected Vector3 to 		= Vector3.zero;

	public Vector3 To {
		get {return to;}
		set {to = value;}
	}
	
	public Vector3	From {
		get {return from;}
		set {from = value;}
	}

	protected override void Awake()
	{
		base.Awake();

		From = transform.localScale;
	}

	protected override void UpdateValue()
	{
		transform.localScale = Vector3.Lerp( From, To, Value );
	}
}
