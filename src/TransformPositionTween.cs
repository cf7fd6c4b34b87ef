/*
 * Moves the transform in world space from its Awake position toward toLocation, and destroys
 * itself in Awake if toLocation is unset.
 */
using UnityEngine;
using GameClient;

public class TransformPositionTween:AbstractTween {

	public Transform				toLocation;
	private Vector3					from;

	protected override void Awake()
	{
		base.Awake();

		if(toLocation == null){
			Destroy(this);
			return;
		}

		from = transform.position;
	}

	protected override void UpdateValue()
	{
		// toLocation's position is read on every update, so a moving target is followed.
		transform.position = Vector3.Lerp( from, toLocation.position, Value );
	}

	void OnDrawGizmosSelected()
	{
		// draw the movement line
		if (toLocation != null)
		{
			Gizmos.DrawLine( transform.position, toLocation.position );
		}
	}
}
