/*
 * Spawns weather particle effects around the camera when it enters a trigger zone that has
 * VfxWeatherChance and a rain, snow or sand tag, and otherwise sometimes plays a sunlight effect.
 * Each entry rolls once for any weather and once for the severe variant, and at most one weather
 * effect is held at a time. On exit the effect stops looping and is handed to VfxDestroySelf to
 * finish. A combat-map camera teleport destroys it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using System;
using Turbine.Diagnostics;
using GameClient;

namespace GameClient
{
public class VfxCameraWeather : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem rainVfx;
	[SerializeField]
	private ParticleSystem rainStormVfx;
	[SerializeField]
	private ParticleSystem snowVfx;
	[SerializeField]
	private ParticleSystem snowStormVfx;
	[SerializeField]
	private ParticleSystem sandVfx;
	[SerializeField]
	private ParticleSystem sandStormVfx;
	[SerializeField]
	private ParticleSystem sunlightVfx;
	[SerializeField]
	private float percentChanceOfSunlight = 50f;

	private float percentChanceOfVfx;
	private float percentChanceOfSevereVfx;
	private GameObject currentVfx;

	void Start()
	{
		GameCameraDirector gameCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);
		gameCamera.TranslationControl.OnCameraTeleported += DestroyWeatherVfx;
	}

	void OnTriggerEnter(Collider vfxCollider)
	{
		ParticleSystem particle = null;

		VfxWeatherChance vfxChance = vfxCollider.gameObject.GetComponent<VfxWeatherChance> ();
		if (vfxChance == null) {
			return;
		}
		percentChanceOfVfx = vfxChance.percentChanceOfVfx;
		percentChanceOfSevereVfx = vfxChance.percentChanceOfSevereVfx;

		float prob = percentChanceOfVfx;
		float prob2 = percentChanceOfSevereVfx;
		float chance = UnityEngine.Random.Range(0f, 100f);

		// With a zone chance of 30, a roll of 20 spawns weather; a roll of 45, or an effect
		// already present, falls back to the sunlight roll. A severe chance of 25 with a second
		// roll of 10 then picks the storm variant.
		if (chance > prob || currentVfx != null) {
			RandomSunlightVfx();
			return;
		}
		if (sunlightVfx.isPlaying) {
			sunlightVfx.Stop ();
		}

		float severeChance = UnityEngine.Random.Range(0f, 100f);
		if (vfxCollider.gameObject.tag == "RainCollider") {
			if (severeChance < prob2) {
				particle = rainStormVfx;
			} else {
				particle = rainVfx;
			}
		}

		if (vfxCollider.gameObject.tag == "SnowCollider") {
			if (severeChance < prob2) {
				particle = snowStormVfx;
			} else {
				particle = snowVfx;
			}
		}

		if (vfxCollider.gameObject.tag == "SandCollider") {
			if (severeChance < prob2) {
				particle = sandStormVfx;
			} else {
				particle = sandVfx;
			}
		}

		var weather = GameObject.Instantiate(particle, gameObject.transform, false);
		currentVfx = weather.gameObject;
	}

	void OnTriggerExit()
	{
		if (currentVfx != null) {
			var main = currentVfx.GetComponent<ParticleSystem> ().main;
			// Turning off looping on the effect and its first child lets the particles die out;
			// enabling VfxDestroySelf then removes the object.
			main.loop = false;
			if (currentVfx.transform.childCount != 0) {
				var sub = currentVfx.transform.GetChild (0).GetComponent<ParticleSystem> ().main;
				sub.loop = false;
			}
			currentVfx.GetComponent<VfxDestroySelf>().enabled = true;
			// Cleared at once, so another zone can spawn its own effect while this one fades.
			currentVfx = null;
			RandomSunlightVfx();
		}
	}

	void RandomSunlightVfx()
	{
		float chance = UnityEngine.Random.Range(0f, 100f);

		// With the default of 50, about half of the rolls start the sunlight effect if it isn't
		// already playing.
		if (chance < percentChanceOfSunlight && !sunlightVfx.isPlaying) {
			sunlightVfx.Play ();
		}		
	}

	void DestroyWeatherVfx()
	{
		if (currentVfx != null) {
			GameObject.Destroy (currentVfx);
			currentVfx = null;
		}
	}

	void OnDestroy()
	{
		// The service may already be gone during shutdown, so unsubscribing is skipped then.
		if (CameraCollectionService.Current == null)
			return;
		
		GameCameraDirector gameCamera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.CombatMap);

		if (gameCamera != null && gameCamera.TranslationControl.OnCameraTeleported != null)
			gameCamera.TranslationControl.OnCameraTeleported -= DestroyWeatherVfx;
	}
}
}
