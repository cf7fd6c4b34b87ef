/*
 * Makes the attached camera render a depth texture from start, leaving any depth mode that is
 * already set unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {

    void Start ()
    {
        Set ();
    }

    void Set ()
    {
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
}
