using UnityEngine;

/// <summary>
/// Alpha fade specifically for a shader property _Color
/// </summary>
public class FTUEShaderAlphaFadeFX : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer render;
    [SerializeField]
    private float fadeTime = 0.5f;

    private float time;

    Color color = Color.white;

    /// <summary>
    /// Alpha goes from 1 to 0 over fadeTime seconds and is clamped at 0 afterward, because Lerp
    /// clamps its parameter.
    /// </summary>
    void Update()
    {
        time += Time.deltaTime / fadeTime;
        color.a = Mathf.Lerp(1, 0, time);
        // Accessing .material creates a per-renderer material copy, so the fade does not touch the
        // shared material.
        render.material.SetColor("_Color", color);
    }
}
