/*
 * Shows a screen-space overlay that outlines the whole screen in a colour and labels it with an
 * action name, then passes a click to a handler supplied by the caller. The static Activate and
 * Deactivate calls go through Instance, which finds or creates a single host object kept across
 * scene loads. Activation stores the name, colour, handler and persistence and shows the host,
 * while deactivation clears them and hides it. Start builds the border sprite before the overlay
 * that uses it.
 */
using Turbine.Logging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Turbine.Diagnostics
{
	public delegate void DebugSelectionHandler (PointerEventData args);

	public class DebugSelector : Unity.NotificationMonoBehaviour, IPointerClickHandler
	{
		protected static Turbine.Logging.ILogger Log = LogManager.GetLogger<DebugSelector> ();

		protected static DebugSelector instance = null;
		/// <summary>
		/// Reading Instance creates the host on first use, so the static Activate and Deactivate
		/// calls always reach an instance.
		/// </summary>
		public static DebugSelector Instance {
			get { EnsureInstance (); return instance; }
		}

		protected Image HighlightFrame {
			get;
			private set;
		}

		protected Image ActionNamePanel {
			get;
			private set;
		}

		protected UnityEngine.UI.Text ActionNameText {
			get;
			private set;
		}

		private string debugActionName = "";
		protected string DebugActionName {
			get
			{
				return debugActionName;
			}
			set
			{
				// The change callback keeps the label in step with the name. Before the overlay
				// exists the label is null, and the current name is copied into it when it is
				// created.
				SetProperty(ref debugActionName, value, "Name", OnDebugActionNameChanged);
			}
		}

		private void OnDebugActionNameChanged ()
		{
			if (ActionNameText != null) {
				ActionNameText.text = DebugActionName;
			}
		}

		private Color highlightColor = Color.red;
		protected Color HighlightColor {
			get
			{
				return highlightColor;
			}
			set
			{
				// Before the overlay exists the callback finds no frame or panel, and
				// CreateActivationHighlight applies the current colour instead.
				SetProperty(ref highlightColor, value, "HighlightColor", OnHighlightColorChanged);
			}
		}

		private void OnHighlightColorChanged ()
		{
			if (HighlightFrame != null) {
				HighlightFrame.color = HighlightColor;
			}

			if (ActionNamePanel != null) {
				ActionNamePanel.color = HighlightColor;
			}
		}

		/// <summary>
		/// This reflects only whether a handler is set, not whether the host game object is shown.
		/// </summary>
		public bool IsActive {
			get {
				return selectionHandler != null;
			}
		}

		private static void EnsureInstance()
		{
			if (instance != null) {
				return;
			}

			// A DebugSelector already in the scene is reused only when enabled. Otherwise instance
			// is overwritten by a new host.
			instance = GameObject.FindObjectOfType<DebugSelector> ();
			if (instance != null && instance.enabled) {
				Log.Info ("A mono behaviour host already existed in the game. Setting the mono behaviour host instance to the existing instance.");
				return;
			}

			var go = new GameObject ("DebugSelector Host");
			GameObject.DontDestroyOnLoad (go);
			instance = go.AddComponent<DebugSelector> ();
			Log.Info ("A new debug selector has been created and is hosted on \"{0}\".", go.name);
		}

		public static void Activate (string debugActionName, Color highlightColor, DebugSelectionHandler selectionHandler)
		{
			Instance.ActivateInternal (debugActionName, highlightColor, false, selectionHandler);
		}

		public static void Activate (string debugActionName, Color highlightColor, bool persistent, DebugSelectionHandler selectionHandler)
		{
			Instance.ActivateInternal (debugActionName, highlightColor, persistent, selectionHandler);
		}

		public static void Deactivate ()
		{
			Instance.DeactivateInternal ();
		}

		private bool isPersistent = false;
		private DebugSelectionHandler selectionHandler = null;

		private void ActivateInternal (string debugActionName, Color highlightColor, bool isPersistent, DebugSelectionHandler selectionHandler)
		{
			DebugActionName = debugActionName;
			HighlightColor = highlightColor;
			this.isPersistent = isPersistent;
			this.selectionHandler = selectionHandler;
			// Showing the host also shows its child canvas, the overlay.
			gameObject.SetActive (true);
		}

		private void DeactivateInternal ()
		{
			DebugActionName = null;
			// Color.clear makes the frame and panel invisible, and clearing the handler makes
			// IsActive false.
			HighlightColor = Color.clear;
			selectionHandler = null;
			gameObject.SetActive (false);
		}

		private void Start ()
		{
			// The sprite must exist before CreateActivationHighlight assigns it to the frame.
			CreateBorderSprite ();
			CreateActivationHighlight ();
		}

		private bool initializedFont = false;
		private void OnGUI ()
		{
			// GUI.skin may only be read during OnGUI, so the label takes its font here on the
			// first call after the label exists.
			if (!initializedFont && ActionNameText != null) {
				ActionNameText.font = GUI.skin.font;
				initializedFont = true;
			}
		}

		private void CreateActivationHighlight ()
		{
			// Create the Canvas
			var canvasObj = new GameObject ();
			canvasObj.name = "Canvas";
			canvasObj.transform.SetParent (this.gameObject.transform);
			var canvas = canvasObj.AddComponent<Canvas> ();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// 32767 is the largest sortingOrder, which puts this overlay above canvases with a
			// lower order.
			canvas.sortingOrder = 32767;
			canvasObj.AddComponent<CanvasScaler> ();
			canvasObj.AddComponent<GraphicRaycaster> ();

			// Create the object to hold the highlight frame
			var gameObject = new GameObject ();
			gameObject.name = "Highlight Frame";
			gameObject.transform.SetParent (canvasObj.transform);

			// Create the highlight frame image
			HighlightFrame = gameObject.AddComponent<Image> ();
			// A sliced sprite with fillCenter off draws only the one-pixel border of the 3x3
			// sprite around the rect, so the screen stays visible inside the frame.
			HighlightFrame.type = Image.Type.Sliced;
			HighlightFrame.fillCenter = false;
			HighlightFrame.color = HighlightColor;
			HighlightFrame.sprite = backgroundSprite;

			// Setup the highlight frame rect transform
			var rectTransform = gameObject.GetComponent<RectTransform> ();
			// Anchors at 0 and 1 with a zero sizeDelta stretch the frame over the whole canvas,
			// which is the whole screen.
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.localPosition = Vector3.zero;
			rectTransform.localScale = Vector3.one;
			rectTransform.sizeDelta = Vector3.zero;

			// Create the object to hold the debug action name 
			var nameObj = new GameObject ();
			nameObj.name = "Debug Action Name";
			nameObj.transform.SetParent (canvasObj.transform);

			// Create the name panel image
			ActionNamePanel = nameObj.AddComponent<Image> ();
			ActionNamePanel.color = HighlightColor;

			// Setup the name panel layout
			var layout = nameObj.AddComponent<HorizontalLayoutGroup> ();
			layout.padding = new RectOffset (5, 5, 5, 5);

			var fitter = nameObj.AddComponent<ContentSizeFitter> ();
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			// Setup the name panel rect transform
			var nameRectTransform = nameObj.GetComponent<RectTransform> ();
			// The anchor and pivot sit at the top-left corner with a zero anchored position, which
			// pins the name panel there. The layout group and fitter size the panel to its text
			// plus 5 pixels of padding on each side.
			nameRectTransform.anchorMin = new Vector2 (0f, 1f);
			nameRectTransform.anchorMax = new Vector2 (0f, 1f);
			nameRectTransform.pivot = new Vector2 (0f, 1f);
			nameRectTransform.localPosition = Vector3.zero;
			nameRectTransform.localScale = Vector3.one;
			nameRectTransform.anchoredPosition = Vector3.zero;

			// Create a text object for the name display
			var nameTextObj = new GameObject ();
			nameTextObj.name = "Debug Action Name";
			nameTextObj.transform.SetParent (nameObj.transform);
			ActionNameText = nameTextObj.AddComponent<UnityEngine.UI.Text> ();
			ActionNameText.text = DebugActionName;
			ActionNameText.fontStyle = FontStyle.Bold;
			ActionNameText.color = Color.white;

			var nameContentFitter = nameTextObj.AddComponent<ContentSizeFitter> ();
			nameContentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			nameContentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			nameTextObj.AddComponent<Outline> ();
		}

		private Sprite backgroundSprite;
		private void CreateBorderSprite ()
		{
			// A white 3x3 texture with a clear centre pixel. With one-pixel borders on every side,
			// the sprite slices into a frame with a transparent middle.
			var tex2d = new Texture2D (3, 3);
			tex2d.SetPixel (0, 0, Color.white);
			tex2d.SetPixel (0, 1, Color.white);
			tex2d.SetPixel (0, 2, Color.white);
			tex2d.SetPixel (1, 0, Color.white);
			tex2d.SetPixel (1, 1, Color.clear);
			tex2d.SetPixel (1, 2, Color.white);
			tex2d.SetPixel (2, 0, Color.white);
			tex2d.SetPixel (2, 1, Color.white);
			tex2d.SetPixel (2, 2, Color.white);
			tex2d.Apply ();

			backgroundSprite = Sprite.Create (tex2d, new Rect (0, 0, tex2d.width, tex2d.height), new Vector2 (0.5f, 0.5f), 16, 0, SpriteMeshType.FullRect, new Vector4 (1f, 1f, 1f, 1f));
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			// A persistent selector stays active across clicks unless the handler throws. A
			// non-persistent one is deactivated by the finally block after every click.
			try {
				if (selectionHandler != null) {
					selectionHandler (eventData);
				}
			} catch (System.Exception ex) {
				Deactivate ();
				Logger.Error ("Debug selection failed for \"{0}\": {1}", DebugActionName, ex);
			} finally {
				if (!isPersistent) {
					Deactivate ();
				}
			}
		}
	}
}
