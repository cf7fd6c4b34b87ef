/*
 * Rotates the transform from its rotation at Awake toward the Euler angles in to, in local or
 * world space.
 */
using UnityEngine;
using GameClient;

public class RotationTween : AbstractTween {

	private Quaternion from;
	public Vector3 to = Vector3.zero;
	public bool useLocal = true;
	
	protected override void Awake() {
		base.Awake();
		if( useLocal ) {
			from = transform.localRotation;
		} else {
			from = transform.rotation;
		}
	}
	
	protected override void UpdateValue() {
		// A negative Value negates the target angles and slerps by the magnitude; for example,
		// Value -0.5 turns halfway toward Euler(-to).
		float val = Mathf.Abs(Value);
		int sign = (Value < 0) ? -1 : 1;

		Quaternion newRot = Quaternion.Slerp(from, Quaternion.Euler(sign * to), val);
		if( useLocal ) {
			transform.localRotation = newRot;
		} else {
			transform.rotation = newRot;
		}
	}

}
