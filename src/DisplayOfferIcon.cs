using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Unity.Bindings;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Assets.Scripts.UI.Activities;

using GameShared;
using GameClient;

public class DisplayOfferIcon : NotificationMonoBehaviour {

	# region Variables and Properties
	/// <summary>
	/// Whole seconds left, rounded up by Update.
	/// </summary>
	private int remainingOfferTime = 0;
	private MtxOfferModel.StoreDisplayOfferData storeDisplayData = null;

	private UnityEngine.Texture2D iconImage = null;
	[SerializeField]
	private RawImage iconImageComponent;

	public int RemainingOfferTime {
		get {
			return this.remainingOfferTime;
		}
		private set {
			this.SetProperty(ref this.remainingOfferTime, value);
		}
	}

	public MtxOfferModel.StoreDisplayOfferData StoreDisplayData {
		get {
			return this.storeDisplayData;
		}
		private set {
			// Each new value triggers a fresh icon texture fetch.
			this.SetProperty(ref this.storeDisplayData, value, "StoreDisplayData", StoreDisplayOfferDataChanged);
		}
	}

	public Texture2D IconImage {
		get {
			return this.iconImage;
		}
		private set {
			this.SetProperty(ref this.iconImage, value);

			// A clear colour hides the RawImage while no texture is loaded.
			if (value != null && this.iconImageComponent != null) {
				this.iconImageComponent.color = Color.white;
			}
			else if (value == null && this.iconImageComponent != null) {
				this.iconImageComponent.color = Color.clear;
			}
		}
	}

	# endregion

	# region Texture Loading
	private void StoreDisplayOfferDataChanged() {
		BeginUiTextureFetch();
	}

	private void BeginUiTextureFetch() {
		ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().StartCoroutine(
			BeginUiTextureFetchCoroutine());
	}

	/// <summary>
	/// The property is cleared before the texture is destroyed, so bindings never read a destroyed
	/// texture.
	/// </summary>
	private void DestroyCurrentImages() {
		if(this.IconImage != null) {
			Texture2D current = this.IconImage;
			this.IconImage = null;
			UnityEngine.Object.Destroy(current);
		}
	}

	/// <summary>
	/// Returns IEnumerable, which the task scheduler runs as a coroutine.
	/// </summary>
	private IEnumerable BeginUiTextureFetchCoroutine() {
		MtxOfferModel.StoreDisplayOfferData displayData = this.StoreDisplayData;
		if (displayData == null) {
			//Dispose of the current image? Probably not a good idea, or at least
			//we should wait a frame to give the UI time to clear bindings ...
			yield return null;
			if (this.StoreDisplayData == null) {
				//And check again - data could've changed midway for some reason
				DestroyCurrentImages();
			}
			yield break;
		}

		//Yield a frame so that other system processing has time to finish, avoiding
		//issues when two bullets are processing near-concurrently and accidentally
		//deleting textures
		yield return null;

		//Similar to processing a response, avoid accidentally doing anything
		//dumb when operating on different data (previously a critical bug we found)
		if (displayData != this.StoreDisplayData) {
			yield break;
		}

		//Destroy any current image(s)
		DestroyCurrentImages();

		//This will NEVER be a product icon, so just handle it as the largest size, which is 256x256
		ActivityUtils.BeginLoadingTextureFromUrl(
				displayData.AssociatedActivity.Icon,
				ActivityUtils.IconWidth, ActivityUtils.IconHeight,
				ActivityUtils.GetSolidTextureFormat())
				.Then(tex => {
					if (this == null || displayData != this.StoreDisplayData) {
						if (tex != null) {
							UnityEngine.Object.Destroy(tex);
						}
						return;
					}
					DestroyCurrentImages();
					this.IconImage = tex;
				});
		yield return null;

		//Do any necessary cleanup of outdated/irrelevant transactions/requests etc
		ActivityUtils.BeginGarbageCleanup();
	}
	# endregion

	# region MonoBehaviour Implementation
	void Update() {
		//Update the remaining time ...
		if (this.StoreDisplayData == null) {
			this.RemainingOfferTime = 0;
		}
		else {
			// Example: 2.3 s left shows 3. An expired offer shows 0.
			TimeSpan span = this.StoreDisplayData.RawOfferData.AvailableUntilTime - DateTimeService.Current.UtcNow;
			//OK, we exploit the fact that the minimum time is two seconds or so - so that it never rounds
			//down to zero for a valid offer
			this.RemainingOfferTime = (int)Math.Max(0, Math.Ceiling(span.TotalSeconds));
		}
	}

	/// <summary>
	/// Textures loaded at runtime are not freed with the component, so they are destroyed here.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		DestroyCurrentImages();
	}
	# endregion
}
