/*
 * Moves the transform from its position at Awake toward To. useLocal decides which position is
 * captured and which is written, local or world.
 */
using UnityEngine;
using GameClient;

public class PositionTween:AbstractTween {

	private Vector3 from;
	[SerializeField]protected Vector3 to 		= Vector3.zero;
	public bool useLocal						= true;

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

		// useLocal should stay the same after Awake, since From was captured in the space it chose
		// then.
		if ( useLocal )
		{
			From = transform.localPosition;
		}
		else
		{
			From = transform.position;
		}
	}

	protected override void UpdateValue ()
	{
		// Vector3.Lerp clamps Value, so curve values outside 0..1 stop at From or To.
		Vector3 position = Vector3.Lerp( From, To, Value );

		if ( useLocal )
		{
			transform.localPosition = position;
		}
		else
		{
			transform.position = position;
		}
	}

	void OnDrawGizmosSelected()
	{
		// draw the movement line
		Vector3 start_pos = transform.position;
		Vector3 to_pos = To;
		if ( useLocal )
		{
			to_pos = transform.TransformPoint(To);
		}
		Gizmos.DrawLine( start_pos, to_pos );
	}
}
