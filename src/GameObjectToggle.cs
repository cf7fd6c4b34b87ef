/*
 * Switches two serialized groups of objects in opposite directions from a single bool, with
 * reverseLogic inverting the result. It reapplies the state on Start, on every ToggleOn write and
 * in the editor via OnValidate.
 */
using Turbine.Unity;
using UnityEngine;

public class GameObjectToggle : NotificationMonoBehaviour
{
    [SerializeField]
    private bool reverseLogic;

    [Tooltip("These objects will be enabled when ToggleOn is true. Otherwise they will be disabled.")]
    [SerializeField] 
    private GameObject[] enableObjects = new GameObject[0];
    [Tooltip("These objects will be enabled when ToggleOn is false. Otherwise they will be disabled.")]
    [SerializeField]
    private GameObject[] disableObjects = new GameObject[0];

    [Tooltip("When ToggleOn is true EnableObjects will be enabled and DisableObjects will be disabled and the opposite when ToggleOn is false.")]
    [SerializeField] 
    private bool toggleOn = true;

    public bool ToggleOn
    {
        get { return toggleOn; }
        set
        {
            this.SetProperty(ref toggleOn, value);
            Refresh();
        }
    }

    void Start()
    {
        Refresh();
    }

	void Refresh()
    {
        for (int i = 0; i < enableObjects.Length; i++)
        {
            // Null array slots are skipped.
            if (enableObjects[i] != null)
            {
                // An object here is active when toggleOn and reverseLogic differ. Example:
                // toggleOn true and reverseLogic true leave enableObjects inactive and
                // disableObjects active.
                enableObjects[i].SetActive(toggleOn != reverseLogic);
            }
        }

        for (int i = 0; i < disableObjects.Length; i++)
        {
            if (disableObjects[i] != null)
            {
                disableObjects[i].SetActive(toggleOn == reverseLogic);
            }
        }
    }

    /// <summary>
    /// Runs when serialized values change in the editor, so the preview follows the inspector.
    /// </summary>
    void OnValidate()
    {
        Refresh();
    }
}
