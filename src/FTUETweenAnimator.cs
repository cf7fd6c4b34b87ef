/*
 * Turns the camera animator on in Awake. On the first disable it turns the animator off and snaps
 * the camera to EnterEndVector; later disables only turn the animator off.
 */
using UnityEngine;

public class FTUETweenAnimator : MonoBehaviour
{
	[SerializeField]
	private Transform camTransform;
	[SerializeField]
	private Animator camController = new Animator();
    [SerializeField]
    private Vector3 EnterEndVector = Vector3.zero;

	private bool enterCheck = true;

	void Awake()
	{
		this.camController.enabled = true;
	}

	void OnDisable()
	{
		this.camController.enabled = false;
		if (enterCheck)
		{
			this.camTransform.localPosition = EnterEndVector;
			this.enterCheck = false;
		}
	}

}
