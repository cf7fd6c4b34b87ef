using UnityEngine;

public class RotateSceneForVFX : MonoBehaviour {

	// Use this for initialization
	void Awake () {

		// Resets this object's rotation to identity once, when it first wakes, before any Start
		// runs.
		transform.eulerAngles = new Vector3 (0, 0, 0);
		
	}
}
