/*
 * Per-zone weather odds, as percentages from 0 to 100, read by VfxCameraWeather when the camera
 * enters this object's trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Turbine;
using GameShared;
using Turbine.Logging;
using Turbine.Diagnostics;
using GameClient;

namespace GameClient {
	public class VfxWeatherChance : MonoBehaviour 
	{
		public float percentChanceOfVfx = 30f;
		public float percentChanceOfSevereVfx = 25f;
	}
}
