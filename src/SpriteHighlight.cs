/*
 * Makes a listed set of SpriteRenderers or UI Images glow by moving them onto intensity shaders
 * and animating an _Intensity value each frame. OnEnable records the original shaders and
 * materials and switches the targets over. Update then does one of two things: while a finger is
 * down it holds the glow after a short delay; otherwise it fades from 2 down to 1 and then pulses
 * between 0.85 and 1.75. OnDisable applies intensity 1, restores the originals and clears the
 * per-enable lists. The shaders and the two intensity materials are static and shared by every
 * instance.
 */
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SpriteHighlight : MonoBehaviour
{
    private static Material imageIntensityMaterial;

    [SerializeField]
    private List<GameObject> m_GameObjectList = null;

    [SerializeField]
    private Color m_ColorPulse = UnityEngine.Color.white;

    private List<MaterialPropertyBlock> materialPropertyBlocks;
    private List<SpriteRenderer> renderers;
    private List<Image> images;
    private List<Sprite> sprites;
    private List<Material> originalImageMaterials;
    private List<Shader> originalSpriteShaders;
    private static Shader shaderImageUI;
    private static Shader shaderSpriteIntensity;
    private static Material spriteInitensityMaterial;
    private bool pulse = true;
    private bool pulseStart = true;
    /// <summary>
    /// This is the starting intensity; OnDisable resets it to 2, so each enable replays the
    /// fade-in.
    /// </summary>
    private float intensity = 2.0f;
    private float startDelay = 0.5f;
    public bool IsFingerDown { get; set; }
    public bool IsSelected { get; set; }

    /// <summary>
    /// The logger is fetched from LogManager on every access.
    /// </summary>
    private Turbine.Logging.ILogger Log { get { return LogManager.GetLogger<SpriteHighlight>(); } }

    private void HandleFingerDown()
    {
        // Counts down in frame time. After 0.5 s the glow is applied and then held at the current
        // intensity, which is 2 if no fade has run yet.
        if (startDelay > 0f)
        {
            startDelay -= Time.deltaTime;
        }
        else
        {
            SetMyPropertyBlock(intensity);
        }
    }

    private void HandlePulseStart()
    {
        // Each frame's step is deltaTime plus 0.015, about 0.032 at 60 fps, so the fade from 2 to
        // 1 takes roughly 32 frames.
        intensity -= (Time.deltaTime + 0.015f);

        SetMyPropertyBlock(intensity);

        if (intensity <= 1)
        {
            pulseStart = false;
        }
    }

    private void HandlePulse()
    {
        // pulse sets the direction. Each frame moves about 0.018 at 60 fps, so one sweep between
        // 0.85 and 1.75 takes roughly 50 frames.
        if (pulse)
        {
            intensity += (Time.deltaTime + 0.0015f);
            if (intensity > 1.75)
            {
                pulse = false;
            }
        }
        else
        {
            intensity -= (Time.deltaTime + 0.0015f);
            if (intensity < 0.85f)
            {
                pulse = true;
            }

        }

        SetMyPropertyBlock(intensity);
    }

    private void Update()
    {
        // Disabling a component makes Unity call OnDisable at once, so the originals are restored
        // once nothing is selected or held.
        if (!IsSelected && !IsFingerDown)
        {
            enabled = false;
        }

        if (IsFingerDown)
        {
            HandleFingerDown();
        }
        else if (pulseStart)
        {
            HandlePulseStart();
        }
        else
        {
            HandlePulse();
        }
    }

    private void SetMyPropertyBlock(float intensity)
    {
        try
        {
            // Images are changed through their material, which OnEnable set to one of the two
            // shared static materials. The change therefore reaches every image using that
            // material. SpriteRenderers get per-renderer property blocks instead.
            for (int i = 0; i < images.Count; i++)
            {
                images[i].material.SetFloat("_Intensity", intensity);
                images[i].material.SetColor("_IntensityColor", m_ColorPulse);
            }

            for (int i = 0; i < renderers.Count; i++)
            {
                materialPropertyBlocks[i].SetFloat("_Intensity", intensity);
                renderers[i].SetPropertyBlock(materialPropertyBlocks[i]);
            }
        }
        catch (System.Exception e)
        {
            Log.Error("{0}", e);
        }
        
    }

    void Awake()
    {
        // Shader.Find runs only for the first instance; its results stay in static fields.
        if (shaderImageUI == null)
        {
            // Cache the shaders
            shaderImageUI = Shader.Find("Turbine/UI-ETC-Intensity");
            shaderSpriteIntensity = Shader.Find("Turbine/Sprites-Default-Intensity");
        }

        // Each Awake creates fresh materials and stores them in the static fields, replacing those
        // set by earlier instances.
        spriteInitensityMaterial = new Material(shaderSpriteIntensity);
        imageIntensityMaterial = new Material(shaderImageUI);

        renderers = new List<SpriteRenderer>();
        images = new List<Image>();
        sprites = new List<Sprite>();

        originalImageMaterials = new List<Material>();
        originalSpriteShaders = new List<Shader>();

        materialPropertyBlocks = new List<MaterialPropertyBlock>();
    }

    void OnEnable()
    {
        // With no targets nothing is switched, and startDelay keeps its previous value.
        if (m_GameObjectList == null || m_GameObjectList.Count == 0)
        {
            return;
        }

        startDelay = 0.5f;

        for (int i = 0; i < m_GameObjectList.Count; i++)
        {
            try
            {
                SpriteRenderer spriteRenderer = m_GameObjectList[i].GetComponent<SpriteRenderer>();
                Image image = m_GameObjectList[i].GetComponent<Image>();

                // An object with neither component is skipped before any property block is made
                // for it.
                if (spriteRenderer == null && image == null)
                {
                    Log.Warn("object referenced is not an Image or sprite renderer");
                    continue;
                }

                // One block is added for each handled object, whether Image or SpriteRenderer.
                MaterialPropertyBlock block = new MaterialPropertyBlock();
                materialPropertyBlocks.Add(block);

                if (spriteRenderer != null)
                {

                    renderers.Add(spriteRenderer);
                    originalSpriteShaders.Add(spriteRenderer.material.shader);
                    // The original shader is recorded before the swap so that OnDisable can put it
                    // back.
                    spriteRenderer.material.shader = shaderSpriteIntensity;
                    // handle spriteRenderers
                    Sprite sprite = spriteRenderer.sprite;
                    sprites.Add(sprite);
                    // The block passes the sprite's texture, and its alpha-split texture if it has
                    // one, to the intensity shader.
                    block.SetTexture("_MainTex", sprite.texture);

                    if (sprite.associatedAlphaSplitTexture != null)
                    {
                        block.SetTexture("_AlphaTex", sprite.associatedAlphaSplitTexture);
                    }

                    block.SetColor("_IntensityColor", m_ColorPulse);
                    spriteRenderer.SetPropertyBlock(block);

                }
                else if (image != null)
                {
                    images.Add(image);

                    if (image.material != null)
                    {
                        originalImageMaterials.Add(image.material);
                        image.material.SetColor("_IntensityColor", m_ColorPulse);
                        image.material = imageIntensityMaterial;

                    }

                    // The bool cast uses Unity's object truth test, which is false for a missing
                    // texture. Sprites with an alpha-split texture get the material built from the
                    // UI intensity shader; all others get the sprite intensity material.
                    if (image.sprite != null && (bool)image.sprite.associatedAlphaSplitTexture)
                    {
                        image.material = imageIntensityMaterial;
                    }
                    else
                    {
                        image.material = spriteInitensityMaterial;
                    }

                    image.material.SetColor("_IntensityColor", m_ColorPulse);
                }
            }
            catch (System.Exception e)
            {
                Log.Error("{0}", e);
            }
        }

        // sprites holds one entry per SpriteRenderer, so this check detects a list that mixes both
        // kinds.
        if (images.Count > 0 && sprites.Count > 0)
        {
            Log.Error("Both Images and Sprite renderer are in the GameObject List. The script can only handle 1 type");
        }
    }

    void OnDisable()
    {

        // Intensity 1 is applied first, while the lists still hold the targets.
        SetMyPropertyBlock(1);
        intensity = 2.0f;
        pulseStart = true;

        // A target that fails is logged and skipped, so the rest are still restored.
        for (int i = 0; i < renderers.Count; i++)
        {
            try
            {
                materialPropertyBlocks[i].SetColor("_IntensityColor", Color.white);
                renderers[i].SetPropertyBlock(materialPropertyBlocks[i]);
                renderers[i].material.shader = originalSpriteShaders[i];
            }
            catch (System.Exception e)
            {
                Log.Error("{0}", e);
            }
        }

        for (int i = 0; i < images.Count; i++)
        {
            try
            {
                images[i].material.SetColor("_IntensityColor", Color.white);

                if(originalImageMaterials[i] != null)
                {
                    images[i].material = originalImageMaterials[i];
                }
            }
            catch (System.Exception e)
            {
                Log.Error("{0}", e);
            }
        }

        // The lists are cleared so the next OnEnable builds them afresh.
        renderers.Clear();
        images.Clear();
        sprites.Clear();
        originalImageMaterials.Clear();
        materialPropertyBlocks.Clear();

        enabled = false;
    }
}
