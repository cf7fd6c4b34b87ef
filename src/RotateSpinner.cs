/*
 * Spins its GameObject around the Z axis at a frame-rate independent speed, clockwise by default.
 */
using UnityEngine;

using Turbine;

public class RotateSpinner : MonoBehaviour
{
	[Range(0,359)]
	[SerializeField]
	private int degreesPerSecond = 125;

	[SerializeField]
	private bool clockwise = true;
	
	private void Update ()
	{
		// Negative Z is clockwise. Example: 125 degrees per second at 0.02 s per frame turns 2.5
		// degrees.
		gameObject.transform.Rotate(0, 0, (clockwise ? -1 : 1) * (float)degreesPerSecond * Time.deltaTime);
	}
}
