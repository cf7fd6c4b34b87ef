// Stands in for the Unity engine (UnityEngine.UI and the UI module's Canvas types): the uGUI components keep their
// state and raise their events (Button.onClick, Toggle/Slider/InputField/Dropdown/ScrollRect.onValueChanged) when
// their values change; nothing is drawn. Layout groups place their children by the preferred sizes when rebuilt
// (LayoutRebuilder, or at the end of a frame in which layout was marked dirty).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        internal static void RaiseWillRender() { willRenderCanvases?.Invoke(); }
        public static void ForceUpdateCanvases() { RaiseWillRender(); }

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int renderOrder { get { return sortingOrder; } }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Always the whole screen here; in Unity it depends on the canvas's render mode and
        /// camera.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        public static Material GetDefaultCanvasMaterial() { return new Material(Shader.Find("UI/Default")); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0, uv1;
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the screen point goes through the rect's inverse transform
            // as if it were a world point; Unity casts a ray through cam, or straight ahead when
            // cam is null, onto the rect's plane.
            localPoint = rect != null ? (Vector2)rect.InverseTransformPoint(screenPoint) : Vector2.zero;
            return rect != null;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Returns the screen point unchanged, with no projection onto the rect's plane as
            // Unity does; only a null rect gives false.
            worldPoint = screenPoint;
            return rect != null;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint; }
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rt = child as RectTransform;
            if (rt == null) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var b = new Bounds(root.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(root.InverseTransformPoint(corners[i]));
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) { return CalculateRelativeRectTransformBounds(trans, trans); }
        /// <summary>
        /// Returns the point unchanged; Unity snaps it to whole pixels on a pixel-perfect canvas.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
    }
}

namespace UnityEngine.UI
{
    public interface ICanvasElement { void Rebuild(CanvasUpdate executing); Transform transform { get; } void LayoutComplete(); void GraphicUpdateComplete(); bool IsDestroyed(); }
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IClippable { void RecalculateClipping(); }
    public interface IMaskable { void RecalculateMasking(); }

    public class CanvasUpdateRegistry
    {
        public static CanvasUpdateRegistry instance { get; } = new CanvasUpdateRegistry();
    }

    /// <summary>Builds a UI mesh: vertices and triangles in lists (nothing renders them).</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// The mesh is ignored, so the helper starts empty; Unity copies the mesh's vertices and
        /// triangles into it.
        /// </summary>
        public VertexHelper(Mesh m) { }
        public int currentVertCount { get { return m_Verts.Count; } }
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() { Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { AddVert(new UIVertex { position = position, color = color, uv0 = uv0, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f) }); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent) { AddVert(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent }); }
        public void AddVert(UIVertex v) { m_Verts.Add(v); }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = Canvas.GetDefaultCanvasMaterial()); } }
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture { get { return null; } }
        /// <summary>
        /// Always 0; Unity reports the graphic's absolute draw depth in its canvas.
        /// </summary>
        public int depth { get { return 0; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
        protected bool useLegacyMeshGeneration { get; set; }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// This and SetMaterialDirty do nothing, so a change of color, sprite, fill or material
        /// never queues a mesh or material rebuild; Unity registers the graphic for rebuild before
        /// the next render.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { if (update == CanvasUpdate.PreRender) { using (var vh = new VertexHelper()) OnPopulateMesh(vh); } }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var c = (Color32)color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Ignores the point and, unlike Unity, consults no ICanvasRaycastFilter or
        /// CanvasGroup.blocksRaycasts above it; any active, enabled raycast target answers true.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && raycastTarget; }
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
        public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        /// <summary>
        /// Sets the renderer color at once and ignores duration and ignoreTimeScale; Unity tweens
        /// toward the target over duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        /// <summary>
        /// No mask or stencil is applied: the material comes back unchanged, and clipping and
        /// masking do nothing.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
    }

    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter, ISerializationCallbackReceiver
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField, Range(0f, 1f)] float m_FillAmount = 1f;

        protected Image() { useLegacyMeshGeneration = false; }
        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
        public Sprite overrideSprite { get { return activeSprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public float pixelsPerUnit { get { float spritePpu = activeSprite != null ? activeSprite.pixelsPerUnit : 100f; var c = canvas; float refPpu = c != null ? c.referencePixelsPerUnit : 100f; return spritePpu / refPpu; } }
        public override Texture mainTexture { get { return activeSprite != null ? activeSprite.texture : null; } }
        public override void SetNativeSize()
        {
            if (activeSprite == null) return;
            float w = activeSprite.rect.width / pixelsPerUnit, h = activeSprite.rect.height / pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
            SetAllDirty();
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        /// <summary>
        /// Always the sprite's size over pixelsPerUnit; Unity gives Sliced and Tiled images the
        /// size of the sprite's borders instead.
        /// </summary>
        public virtual float preferredWidth { get { return activeSprite == null ? 0f : activeSprite.rect.width / pixelsPerUnit; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return activeSprite == null ? 0f : activeSprite.rect.height / pixelsPerUnit; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
        public virtual void OnBeforeSerialize() { }
        public virtual void OnAfterDeserialize() { }
    }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        protected RawImage() { }
        public Texture texture { get { return m_Texture; } set { m_Texture = value; SetMaterialDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture { get { return m_Texture; } }
        public override void SetNativeSize() { if (m_Texture != null) { rectTransform.anchorMax = rectTransform.anchorMin; rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height); } }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10, m_MaxSize = 40;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_AlignByGeometry;

        protected Text() { useLegacyMeshGeneration = false; }
        public virtual string text { get { return m_Text; } set { value = value ?? ""; if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } } }
        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetAllDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; } }
        /// <summary>
        /// Always 1 here; Unity derives it from the canvas scale factor or the font's size.
        /// </summary>
        public float pixelsPerUnit { get { return 1f; } }
        public override Texture mainTexture { get { return null; } }

        /// <summary>An estimate (no font rasterizer): half the font size per character, one line per '\n'.</summary>
        string Plain { get { var t = m_Text ?? ""; return m_RichText ? System.Text.RegularExpressions.Regex.Replace(t, "<[^>]+>", "") : t; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        /// <summary>
        /// Tags are stripped first when rich text is on: "&lt;b&gt;Hi&lt;/b&gt;\nthere" at font
        /// size 14 has a longest line of 5 characters, so 5 × 14 × 0.5 = 35 wide, and 2 lines give
        /// 2 × 14 × 1 × 1.15 = 32.2 high.
        /// </summary>
        public virtual float preferredWidth { get { return Plain.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return Plain.Split('\n').Length * m_FontSize * m_LineSpacing * 1.15f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_DisabledColor;
        [SerializeField] float m_ColorMultiplier, m_FadeDuration;
        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }
        public static ColorBlock defaultColorBlock { get { return new ColorBlock { m_NormalColor = Color.white, m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), m_ColorMultiplier = 1f, m_FadeDuration = 0.1f }; } }
        public bool Equals(ColorBlock o) { return normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration; }
        public override bool Equals(object obj) { return obj is ColorBlock b && Equals(b); }
        public override int GetHashCode() { return normalColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }


    /// <summary>
    /// Empty here; Unity's version holds the trigger names used by the Animation transition.
    /// </summary>
    [Serializable]
    public class AnimationTriggers
    {
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] Mode m_Mode;
        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }
        static readonly List<Selectable> s_List = new List<Selectable>();

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        bool m_GroupsAllowInteraction = true;
        bool m_PointerInside, m_PointerDown, m_HasSelection;

        protected Selectable() { }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public bool interactable { get { return m_Interactable; } set { if (m_Interactable != value) { m_Interactable = value; OnSetProperty(); } } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        protected SelectionState currentSelectionState { get { if (!IsInteractable()) return SelectionState.Disabled; if (m_PointerDown) return SelectionState.Pressed; if (m_HasSelection || m_PointerInside) return SelectionState.Highlighted; return SelectionState.Normal; } }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable || !m_GroupsAllowInteraction) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>()) { if (!g.interactable) return false; if (g.ignoreParentGroups) break; }
            return true;
        }
        protected override void Awake() { base.Awake(); if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { base.OnEnable(); s_List.Add(this); }
        protected override void OnDisable() { s_List.Remove(this); m_PointerDown = m_PointerInside = m_HasSelection = false; base.OnDisable(); }
        protected override void OnCanvasGroupChanged() { }
        void OnSetProperty() { DoStateTransition(currentSelectionState, false); }
        /// <summary>
        /// Does nothing, so no transition is shown; Unity tints the target graphic, swaps its
        /// sprite or fires an animator trigger according to transition.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        /// <summary>
        /// Does nothing; Unity moves the selection to the neighbouring Selectable in the direction
        /// of the move.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
        /// <summary>
        /// Any pointer button counts here; Unity reacts only to the left button and selects only
        /// when the navigation mode is not None.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) { m_PointerDown = true; Select(); } }
        public virtual void OnPointerUp(PointerEventData eventData) { m_PointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; }
        public virtual void Select() { var es = EventSystem.current; if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        protected Button() { }
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        protected Toggle() { }
        public ToggleGroup group
        {
            get { return m_Group; }
            set { if (m_Group != null) m_Group.UnregisterToggle(this); m_Group = value; if (m_Group != null && IsActive()) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); } }
        }
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) { m_IsOn = true; m_Group.NotifyToggleOn(this, sendCallback); }
            }
            // The graphic's alpha jumps to 1 or 0 at once; Unity fades it with CrossFadeAlpha
            // unless the transition is None.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }
        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); base.OnDisable(); }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        protected ToggleGroup() { }
        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }
        public void NotifyToggleOn(Toggle toggle) { NotifyToggleOn(toggle, true); }
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // A toggle outside the group is not checked for here; Unity throws ArgumentException
            // for it.
            foreach (var t in m_Toggles.ToArray())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction;
        [SerializeField] float m_MinValue, m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider() { }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            // Only the value changes: handleRect is never moved to match it, as Unity does after
            // each change.
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        /// <summary>
        /// Does nothing, so dragging never changes the value; Unity sets it from the pointer's
        /// position along the slider.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction;
        [SerializeField, Range(0f, 1f)] float m_Value, m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
        protected Scrollbar() { }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }
        public void SetValueWithoutNotify(float input) { Set(input, false); }
        void Set(float input, bool sendCallback) { float old = m_Value; m_Value = Mathf.Clamp01(input); if (old != m_Value && sendCallback) m_OnValueChanged.Invoke(value); }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Does nothing; Unity moves the value with the pointer. Neither value nor size moves or
        /// resizes the handle here.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity;

        protected ScrollRect() { }
        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Vector2 normalizedPosition { get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); } set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        /// <summary>Position of the content in the view along an axis: 0 = start (left/bottom), 1 = end.</summary>
        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            float contentSize = m_Content.rect.size[axis], viewSize = viewRect.rect.size[axis];
            float hidden = contentSize - viewSize;
            // When the content fits in the view this gives 0, where Unity gives 1 if the view's
            // start lies past the content's start; the clamp below keeps the result in 0..1, where
            // Unity's can run outside it while content is pulled past an edge.
            if (hidden <= 0f) return 0f;
            // The content's start is its local position plus its rect's min, set against the view
            // rect in the view's own space, so this matches Unity's bounds-based figure only when
            // the content is an unscaled, unrotated direct child of the view.
            float contentMin = m_Content.localPosition[axis] + m_Content.rect.min[axis];
            float viewMin = viewRect.rect.min[axis];
            return Mathf.Clamp01((viewMin - contentMin) / hidden);
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float contentSize = m_Content.rect.size[axis], viewSize = viewRect.rect.size[axis];
            float hidden = Math.Max(0f, contentSize - viewSize);
            float target = viewRect.rect.min[axis] - value * hidden - m_Content.rect.min[axis];
            var lp = m_Content.localPosition;
            if (Math.Abs(lp[axis] - target) > 0.01f)
            {
                var ap = m_Content.anchoredPosition;
                ap[axis] += target - lp[axis];
                m_Content.anchoredPosition = ap;
                m_Velocity[axis] = 0f;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null || position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
            m_OnValueChanged.Invoke(normalizedPosition);
        }
        public virtual void StopMovement() { m_Velocity = Vector2.zero; }
        /// <summary>
        /// This, the drag handlers and LateUpdate do nothing: the wheel and pointer never move the
        /// content, and there is no inertia, elasticity or scrollbar sync; velocity is only stored.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        protected virtual void LateUpdate() { }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return -1f; } }
        public virtual float preferredWidth { get { return -1f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return -1f; } }
        public virtual float preferredHeight { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return -1; } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        RectTransform rectTransform { get { return (RectTransform)transform; } }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] OnValidateInput m_OnValidateInput;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        [SerializeField] protected string m_Text = "";
        bool m_Focused;

        protected InputField() { }
        public string text { get { return m_Text; } set { SetText(value, true); } }
        /// <summary>
        /// Text is stored as given; Unity would first cut it to its character limit and, for any
        /// contentType other than Standard, filter each character.
        /// </summary>
        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string(m_AsteriskChar, value.Length) : value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
        public TouchScreenKeyboardType keyboardType { get { return m_KeyboardType; } set { m_KeyboardType = value; } }
        public bool isFocused { get { return m_Focused; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) m_Focused = true; }
        public void DeactivateInputField() { if (!m_Focused) return; m_Focused = false; m_OnEndEdit.Invoke(m_Text); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Does nothing, so keys are never read while focused: text changes only through the text
        /// property, unlike Unity, which handles keyboard events here.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !m_Focused) ActivateInputField(); }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return m_TextComponent != null ? m_TextComponent.preferredWidth : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return m_TextComponent != null ? m_TextComponent.preferredHeight : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 1; } }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class OptionData
        {
            [SerializeField] string m_Text; [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }
        [Serializable] public class OptionDataList { [SerializeField] List<OptionData> m_Options = new List<OptionData>(); public List<OptionData> options { get { return m_Options; } set { m_Options = value; } } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        protected Dropdown() { }
        public RectTransform template { get { return m_Template; } set { m_Template = value; } }
        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        void Set(int v, bool sendCallback)
        {
            if (Application.isPlaying && (v == m_Value || options.Count == 0)) return;
            // Unity also refreshes the caption text and image after the value changes; nothing
            // shown is updated here.
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(o => new OptionData(o))); }
        public void AddOptions(List<Sprite> options) { this.options.AddRange(options.Select(o => new OptionData(o))); }
        /// <summary>Nothing is drawn here, so no option list is built; choosing happens through value.</summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    // ---- layout ---------------------------------------------------------------------------------------------------

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16, ScaleX = 32, ScaleY = 64, ScaleZ = 128,
        AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY, AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ, Scale = ScaleX | ScaleY | ScaleZ,
        AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY, Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY, Pivot = PivotX | PivotY,
    }

    public static class LayoutUtility
    {
        static float Get(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float value = defaultValue; int priority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; value = v; }
                else if (e.layoutPriority == priority && v > value) value = v;
            }
            return value;
        }
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return Get(rect, e => e.minWidth, 0f); }
        public static float GetPreferredWidth(RectTransform rect) { return Math.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0f)); }
        public static float GetFlexibleWidth(RectTransform rect) { return Get(rect, e => e.flexibleWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return Get(rect, e => e.minHeight, 0f); }
        public static float GetPreferredHeight(RectTransform rect) { return Math.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0f)); }
        public static float GetFlexibleHeight(RectTransform rect) { return Get(rect, e => e.flexibleHeight, 0f); }
    }

    /// <summary>Runs the layout pass (input sizes bottom-up, then placement top-down) on a rect's subtree.</summary>
    public class LayoutRebuilder
    {
        static readonly List<RectTransform> s_Dirty = new List<RectTransform>();
        static bool s_Hooked;

        /// <summary>
        /// Unlike Unity, a rect is queued even when neither it nor a layout-group parent controls
        /// layout; the root is found only at rebuild time, in RebuildDirty.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            if (!s_Hooked) { s_Hooked = true; Canvas.willRenderCanvases += RebuildDirty; }
            if (!s_Dirty.Contains(rect)) s_Dirty.Add(rect);
        }
        static void RebuildDirty()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var rect in dirty)
            {
                if (rect == null) continue;
                var root = rect;
                // Climbs while the parent has any ILayoutGroup component, enabled or not; Unity
                // stops at a parent whose layout groups are all disabled.
                for (var p = rect.parent as RectTransform; p != null && p.GetComponent<ILayoutGroup>() != null; p = p.parent as RectTransform) root = p;
                ForceRebuildLayoutImmediate(root);
            }
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            Inputs(layoutRoot, true);
            Controllers(layoutRoot, true);
            Inputs(layoutRoot, false);
            Controllers(layoutRoot, false);
        }
        static void Inputs(RectTransform rect, bool horizontal)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            // Every active descendant is visited; Unity descends only into a rect that itself has
            // an enabled layout element or a layout group.
            foreach (Transform child in rect) Inputs(child as RectTransform, horizontal);
            foreach (var c in rect.GetComponents<Component>())
                if (c is ILayoutElement e && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    try { if (horizontal) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
        }
        static void Controllers(RectTransform rect, bool horizontal)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = rect.GetComponents<Component>().OfType<ILayoutController>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var c in controllers.Where(c => c is ILayoutSelfController).Concat(controllers.Where(c => !(c is ILayoutSelfController))))
            {
                try { if (horizontal) c.SetLayoutHorizontal(); else c.SetLayoutVertical(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            // The whole active subtree is visited; Unity stops descending below a rect with no
            // layout controller, since deeper controllers are rebuilt as their own roots.
            foreach (Transform child in rect) Controllers(child as RectTransform, horizontal);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] RectTransform m_Rect;
        protected DrivenRectTransformTracker m_Tracker;
        Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;
        [NonSerialized] List<RectTransform> m_RectChildren = new List<RectTransform>();

        protected LayoutGroup() { if (m_Padding == null) m_Padding = new RectOffset(); }
        public RectOffset padding { get { return m_Padding; } set { SetProperty(ref m_Padding, value); } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { SetProperty(ref m_ChildAlignment, value); } }
        protected RectTransform rectTransform { get { return m_Rect ?? (m_Rect = GetComponent<RectTransform>()); } }
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform t in rectTransform)
            {
                var rect = t as RectTransform;
                if (rect == null || !rect.gameObject.activeInHierarchy) continue;
                if (rect.GetComponents<Component>().OfType<ILayoutIgnorer>().Any(i => i.ignoreLayout)) continue;
                m_RectChildren.Add(rect);
            }
            m_Tracker.Clear();
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth { get { return GetTotalMinSize(0); } }
        public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
        public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
        public virtual float minHeight { get { return GetTotalMinSize(1); } }
        public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
        public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }
        public virtual int layoutPriority { get { return 0; } }

        protected float GetTotalMinSize(int axis) { return m_TotalMinSize[axis]; }
        protected float GetTotalPreferredSize(int axis) { return m_TotalPreferredSize[axis]; }
        protected float GetTotalFlexibleSize(int axis) { return m_TotalFlexibleSize[axis]; }
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = rectTransform.rect.size[axis];
            float surplus = availableSpace - requiredSpace;
            float alignment = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }
        protected float GetAlignmentOnAxis(int axis) { return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f; }
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin; m_TotalPreferredSize[axis] = totalPreferred; m_TotalFlexibleSize[axis] = totalFlexible;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) { if (rect != null) SetChildAlongAxisWithScale(rect, axis, pos, 1f); }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) { if (rect != null) SetChildAlongAxisWithScale(rect, axis, pos, size, 1f); }
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null) return;
            SetAnchorsTopLeft(rect, axis);
            var ap = rect.anchoredPosition;
            ap[axis] = axis == 0 ? pos + rect.sizeDelta[axis] * rect.pivot[axis] * scaleFactor : -pos - rect.sizeDelta[axis] * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = ap;
        }
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            SetAnchorsTopLeft(rect, axis);
            var sd = rect.sizeDelta; sd[axis] = size; rect.sizeDelta = sd;
            var ap = rect.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * rect.pivot[axis] * scaleFactor : -pos - size * (1f - rect.pivot[axis]) * scaleFactor;
            rect.anchoredPosition = ap;
        }
        static void SetAnchorsTopLeft(RectTransform rect, int axis)
        {
            var min = rect.anchorMin; var max = rect.anchorMax;
            // Only this axis's anchors move to the top-left corner; Unity sets both axes' anchors
            // there on each call, so here the other axis keeps its anchors until its own pass.
            min[axis] = max[axis] = axis == 0 ? 0f : 1f;
            rect.anchorMin = min; rect.anchorMax = max;
        }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { m_Tracker.Clear(); base.OnDisable(); }
        /// <summary>
        /// Does nothing more here; Unity marks a root layout group dirty when its own rect changes
        /// size.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); }
        protected virtual void OnTransformChildrenChanged() { SetDirty(); }
        protected override void OnDidApplyAnimationProperties() { SetDirty(); }
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }
        /// <summary>
        /// Marks at once, even mid-rebuild; RebuildDirty works on a copy, so such a mark waits for
        /// the next rebuild, where Unity defers it to the next frame.
        /// </summary>
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true, m_ChildControlHeight = true;
        /// <summary>
        /// Never read: child scale does not enter the sizes here, as it does in Unity when these
        /// are set.
        /// </summary>
        [SerializeField] protected bool m_ChildScaleWidth, m_ChildScaleHeight;
        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

        void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize) { min = child.sizeDelta[axis]; preferred = min; flexible = 0f; }
            else { min = LayoutUtility.GetMinSize(child, axis); preferred = LayoutUtility.GetPreferredSize(child, axis); flexible = LayoutUtility.GetFlexibleSize(child, axis); }
            if (childForceExpand) flexible = Math.Max(flexible, 1f);
        }

        /// <summary>Sums (along the group's axis) or takes the largest (across it) of the children's sizes.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                GetChildSizes(rectChildren[i], axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                if (alongOtherAxis)
                {
                    totalMin = Math.Max(min + combinedPadding, totalMin);
                    totalPreferred = Math.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Math.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing; totalPreferred += preferred + spacing; totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            totalPreferred = Math.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            bool alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in rectChildren)
                {
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace);
                    if (controlSize) SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    else SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float itemFlexibleMultiplier = 0f;
            float surplusSpace = size - GetTotalPreferredSize(axis);
            if (surplusSpace > 0f)
            {
                if (GetTotalFlexibleSize(axis) == 0f) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else itemFlexibleMultiplier = surplusSpace / GetTotalFlexibleSize(axis);
            }
            float minMaxLerp = 0f;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis)) minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }


    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;
        protected GridLayoutGroup() { }
        public Corner startCorner { get { return m_StartCorner; } set { SetProperty(ref m_StartCorner, value); } }
        public Axis startAxis { get { return m_StartAxis; } set { SetProperty(ref m_StartAxis, value); } }
        public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
        public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public Constraint constraint { get { return m_Constraint; } set { SetProperty(ref m_Constraint, value); } }
        public int constraintCount { get { return m_ConstraintCount; } set { SetProperty(ref m_ConstraintCount, Math.Max(1, value)); } }

        int Columns()
        {
            if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount) return Math.Max(1, Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount));
            float width = rectTransform.rect.size.x;
            return Math.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int cols = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount : m_Constraint == Constraint.FixedRowCount ? Mathf.CeilToInt(rectChildren.Count / (float)m_ConstraintCount - 0.001f) : 1;
            int prefCols = m_Constraint == Constraint.Flexible ? Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count)) : cols;
            SetLayoutInputForAxis(padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x, padding.horizontal + (cellSize.x + spacing.x) * prefCols - spacing.x, -1f, 0);
        }
        public override void CalculateLayoutInputVertical()
        {
            // With FixedRowCount the rows come from Columns() and the child count, not the
            // constraint: 1 child with 2 rows gives 1 column and so 1 row reserved, where Unity
            // reserves the 2 asked; no children give 0 rows and a height of padding.vertical minus
            // spacing.y.
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)Columns() - 0.001f);
            float minSpace = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1f, 1);
        }
        public override void SetLayoutHorizontal() { SetCells(0); }
        public override void SetLayoutVertical() { SetCells(1); }
        void SetCells(int axis)
        {
            int cols = Columns();
            int rows = Math.Max(1, Mathf.CeilToInt(rectChildren.Count / (float)cols));
            int cornerX = (int)startCorner % 2, cornerY = (int)startCorner / 2;
            // Unlike Unity, columns and rows are not clamped to the child count, and a Flexible
            // grid with a vertical start axis takes its rows from the columns, not from the
            // height. With FixedColumnCount 4, two children and UpperRight: cols 4 and rows 1, so
            // the first child is mirrored to column 3 and the block aligns as four cells wide;
            // Unity counts 2 columns and puts it in column 1.
            int cellsPerMainAxis = startAxis == Axis.Horizontal ? cols : rows;
            var required = new Vector2(cols * cellSize.x + (cols - 1) * spacing.x, rows * cellSize.y + (rows - 1) * spacing.y);
            var start = new Vector2(GetStartOffset(0, required.x), GetStartOffset(1, required.y));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                int px = startAxis == Axis.Horizontal ? i % cellsPerMainAxis : i / cellsPerMainAxis;
                int py = startAxis == Axis.Horizontal ? i / cellsPerMainAxis : i % cellsPerMainAxis;
                if (cornerX == 1) px = cols - 1 - px;
                if (cornerY == 1) py = rows - 1 - py;
                if (axis == 0) SetChildAlongAxis(rectChildren[i], 0, start.x + (cellSize[0] + spacing[0]) * px, cellSize[0]);
                else SetChildAlongAxis(rectChildren[i], 1, start.y + (cellSize[1] + spacing[1]) * py, cellSize[1]);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        [SerializeField] protected FitMode m_HorizontalFit, m_VerticalFit;
        protected ContentSizeFitter() { }
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; SetDirty(); } }
        RectTransform rectTransform { get { return (RectTransform)transform; } }
        void Fit(int axis)
        {
            var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fit == FitMode.Unconstrained) return;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rectTransform, axis) : LayoutUtility.GetPreferredSize(rectTransform, axis);
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
        public virtual void SetLayoutHorizontal() { Fit(0); }
        public virtual void SetLayoutVertical() { Fit(1); }
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        /// <summary>
        /// Empty here, so a size change of this rect marks nothing; Unity's fitter marks itself
        /// dirty.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() { }
    }



    // ---- effects, masks, canvas helpers ------------------------------------------------------------------------------

    [RequireComponent(typeof(Graphic))]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] Graphic m_Graphic;
        protected Graphic graphic { get { return m_Graphic ?? (m_Graphic = GetComponent<Graphic>()); } }
        public virtual void ModifyMesh(Mesh mesh) { }
        public abstract void ModifyMesh(VertexHelper vh);
        protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
        protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        protected Shadow() { }
        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }
        /// <summary>
        /// Adds nothing; Unity appends offset copies of the vertices in effectColor, one for Shadow
        /// and four for Outline.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }
    public class Outline : Shadow { protected Outline() { } public override void ModifyMesh(VertexHelper vh) { } }



    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        [SerializeField] float m_ReferencePixelsPerUnit = 100f, m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        protected CanvasScaler() { }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Math.Max(0.01f, value); } }
        /// <summary>
        /// Does nothing, so the scaler never sets the canvas's scaleFactor or reference pixels per
        /// unit from the screen, as Unity does on each update.
        /// </summary>
        protected virtual void Handle() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        [SerializeField] protected BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;
        protected GraphicRaycaster() { }
        public override int sortOrderPriority { get { return GetComponent<Canvas>()?.sortingOrder ?? 0; } }
        public override int renderOrderPriority { get { return GetComponent<Canvas>()?.renderOrder ?? 0; } }
        /// <summary>
        /// A WorldSpace canvas without a worldCamera gives null here; Unity falls back to
        /// Camera.main and gives null only for overlay or a ScreenSpaceCamera canvas without a
        /// camera.
        /// </summary>
        public override Camera eventCamera { get { var c = GetComponent<Canvas>(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; } }
        /// <summary>No screen here: hits the active raycast-target graphics under the canvas whose rect holds the point.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Hits come in GetComponentsInChildren order with depth 0, not sorted front-most first
            // as in Unity, and the blocking settings, CanvasGroup.blocksRaycasts and
            // Graphic.Raycast are not consulted.
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, eventCamera)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position, index = resultAppendList.Count, depth = g.depth });
            }
        }
    }


}
