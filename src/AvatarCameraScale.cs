using UnityEngine;
using Turbine.Logging;

/// <summary>
/// Script will auto-scale an orthographic camera so that it's size matches the unit size of the parent canvas.
/// Use this when attempting to match canvas assets 1:1 in the 3D space.
/// </summary>
public class AvatarCameraScale : MonoBehaviour
{
    Vector3 scale = new Vector3();

    // Use this for initialization
    void Start()
    {
        // Only the nearest ancestor holding a Canvas is used; the object itself is not checked.
        var camera = GetComponent<Camera>();
        var canvas = FindCanvasParent(gameObject);

        if (camera == null)
        {
            LogManager.GetLogger<AvatarCameraScale>().Error("This script belongs on a camera");
            return;
        }

        if (canvas == null)
        {
            LogManager.GetLogger<AvatarCameraScale>().Error("This script must live under a canvas");
            return;
        }

        scale = canvas.transform.localScale;
        // Sets the orthographic size from the canvas x scale only; a non-uniform canvas scale is
        // not taken into account.
        camera.orthographicSize = scale.x;
    }

    /// <summary>
    /// Walks parents recursively and returns null when the root is reached.
    /// </summary>
    private GameObject FindCanvasParent(GameObject go)
    {
        if (go == null || go.transform.parent == null)
        {
            return null;
        }

        go = go.transform.parent.gameObject;

        if (go.GetComponent<Canvas>() != null)
        {
            return go;
        }

        return FindCanvasParent(go);
    }
}
