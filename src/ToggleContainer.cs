using GameClient;
using UnityEngine;

/// <summary>
/// Toggles view state between collapsed and expanded.
/// </summary>
public class ToggleContainer : MonoBehaviour
{
	public GameObject container;

    /// <summary>
    /// The tween is optional; without one only the container's visibility changes.
    /// </summary>
    [Tooltip("Attach Game Object if you want an image to rotate when container is expanded/collapsed. Example: An arrow")]
	public bool expanded;

    [SerializeField]
    private AbstractTween tween;

    private void Start()
    {
		// Applies the serialized expanded state at start so the view matches the inspector value.
		UpdateContainer();
    }

	/// <summary>
	/// Call to toggle the container to collapse or expand.
	/// </summary>
    public void OnClick()
    {
        expanded = !expanded;
        UpdateContainer();
    }

    private void UpdateContainer()
    {
        container.SetActive(expanded);
        if (tween != null)
        {
            Rotate();
        }
    }

    private void Rotate()
    {
        if (expanded)
        {
            // Expanding plays the tween forward and collapsing plays it in reverse, so the image
            // returns to its starting pose.
            tween.Play();
        }
        else
        {
            tween.PlayReverse();
        }
    }
}
