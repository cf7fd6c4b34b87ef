using UnityEngine;

/// <summary>
/// Scales a unity 3D box object to be the size of the avatar canvas.  
/// </summary>
public class AvatarMeshBoxScale : MonoBehaviour
{
    // Update is called once per frame
    void Update ()
    {
        var canvas = gameObject.GetComponentInParent<Canvas>();

        if (canvas != null)
        {
            var canvasScale = canvas.transform.localScale;

            // A zero canvas scale on any axis gives an infinite result.
            canvasScale.x = 1 / canvasScale.x;
            canvasScale.y = 1 / canvasScale.y;
            canvasScale.z = 1 / canvasScale.z;

            transform.localScale = canvasScale;
            enabled = false;
        }
    }
}
