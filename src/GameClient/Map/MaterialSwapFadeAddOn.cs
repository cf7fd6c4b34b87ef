using Turbine.Logging;
using UnityEngine;

namespace GameClient.Map
{
	/// <summary>
	/// Materials on an object can be swapped during fading. The new materials are applied to the object during the fade and the original
	/// materials are re-applied to the object afterwards.
	/// </summary>
	public class MaterialSwapFadeAddOn : MonoBehaviour
	{
		const string FadeMaterialTooltip = "The materials to swap in while fading.";

		#region Unity-editor-exposed fields
		/// <summary>
		/// Material to apply to the object during fade.
		/// </summary>
		[SerializeField, Tooltip(FadeMaterialTooltip)]
		Material[] fadeMaterials;
		#endregion

		/// <summary>
		/// Sets up the component and subscribes to pre- and post-fade notifications.
		/// </summary>
		public void Awake()
		{
			Log = LogManager.GetLogger<MaterialSwapFadeAddOn>();
			Init();
		}

		/// <summary>
		/// Sets up the add-on and subscribes to fade events from the fader component.
		/// </summary>
		protected void Init()
		{
			// Fade events come from a BaseFader on the same object; without one the add-on stays
			// unsubscribed and never swaps.
			eventProvider = gameObject.GetComponent<BaseFader>();
			if (eventProvider == null)
			{
				Log.Error("Error: Using a MaterialSwap add-on requires a base Fader component of some sort on the same object.");
				return;
			}
			eventProvider.PreBeginFadeEvent += BeginFade;
			eventProvider.PostEndFadeEvent += EndFade;

			// The renderer is looked up only after a fader is found, so an object with no fader
			// never has ObjectRenderer set.
			ObjectRenderer = gameObject.GetComponent<Renderer>();
			InitMaterials();
		}

		/// <summary>
		/// Performs pre-fade tasks.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Data about the fade, including fade props.</param>
		protected void BeginFade(object sender, FadeEventArgs eventArgs)
		{
			SwapToFadeMaterials();
		}

		/// <summary>
		/// Performs post-fade tasks.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Data about the fade, including fade props.</param>
		protected void EndFade(object sender, FadeEventArgs eventArgs)
		{
			SwapToOriginalMaterials();
		}

		/// <summary>
		/// Gets the renderer on the object being faded.
		/// If the renderer contains multiple materials, all will be faded.
		/// </summary>
		/// <value>The object renderer component.</value>
		Renderer ObjectRenderer { get; set; }

		/// <summary>
		/// Initializes the storage for the original materials on the object's renderer.
		/// </summary>
		void InitMaterials()
		{
			// Stores the shared materials as they are at Init; materials changed after this point
			// are lost when EndFade restores this array.
			originalMaterials = ObjectRenderer.sharedMaterials;
		}

		/// <summary>
		/// Swaps in the fade materials.
		/// </summary>
		void SwapToFadeMaterials()
		{
			// Writes shared materials, so no per-object copies are made, and the whole material
			// array, element count included, is replaced by fadeMaterials.
			ObjectRenderer.sharedMaterials = fadeMaterials;
		}

		/// <summary>
		/// Swaps in the original materials.
		/// </summary>
		void SwapToOriginalMaterials()
		{
			ObjectRenderer.sharedMaterials = originalMaterials;
		}

		/// <summary>
		/// Cleans up subscriptions to event provider
		/// Removes reference to ObjectRenderer
		/// Removes reference to event provider
		/// </summary>
		public void OnDestroy()
		{
			// Unsubscribing stops the fader from calling back into a destroyed component, whose
			// swaps would then touch a cleared renderer.
			if (eventProvider != null)
			{
				eventProvider.PreBeginFadeEvent -= BeginFade;
				eventProvider.PostEndFadeEvent -= EndFade;
			}

			eventProvider = null;
			ObjectRenderer = null;;
		}

		IFadeEventProvider eventProvider;
		Material[] originalMaterials;
		Turbine.Logging.ILogger Log;
	}
}
