/*
 * Hides its game object at Start unless bindingOverride is set, in which case a binding drives
 * visibility through ActivateGO, optionally inverted by reverseLogic.
 */
using UnityEngine;

public class Deactivate : MonoBehaviour {

	[SerializeField]
	[Tooltip("Check this if you want to Bind to Deactivating the Game Object (Bind to Activate GO). Defaults to Deactivating GO otherwise.")]
	private bool bindingOverride;

	public bool BindingOverride { get { return bindingOverride; } }

	[SerializeField]
	[Tooltip("Check this if you want to deactivate when the override binding is true, rather than false.")]
	private bool reverseLogic;

	private bool destroying;
	static bool quitting = false;

	private bool activateGO;
	public bool ActivateGO
	{
		get { return activateGO; }
		set {
			// Writes are ignored while this component is being destroyed or the application is
			// quitting; quitting is static, so one quit notification blocks every instance.
			if (destroying || quitting || gameObject == null) { return; }
			// Outside play mode the value is dropped and the object is left as it is.
			if (UnityEngine.Application.isPlaying)
			{
				gameObject.SetActive(reverseLogic ? !value : value);
			}
		}
	}

    private void Start()
    {
        if (!bindingOverride) DeactivateGameObject();
    }

	private void OnDestroy()
	{
		destroying = true;
	}

	private void OnApplicationQuit()
	{
		quitting = true;
	}

	private void DeactivateGameObject()
    {
        gameObject.SetActive(false);
    }
}
