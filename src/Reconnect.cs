/*
 * Shows a reconnect countdown after a disconnect and reloads the PreBootstrap scene when it runs
 * out. Start reads the game's reconnect flag and picks a random delay. Update counts it down each
 * frame and exposes it through the notifying Countdown property.
 */
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GameClient;
using Turbine.Game;

public class Reconnect : NotificationMonoBehaviour 
{
	static float maxDuration = 10.0f;
	static float minDuration = 1.0f;

	[SerializeField] private GameObject reconnectDisplay;

	private float timer;
	private bool shouldReconnect;
	private int countdown;
	public int Countdown {
		get {
			return countdown;
		}
		set {
			SetProperty (ref countdown, value);
		}
	}

	void Start () {
		var roninGame = GameBase.Instance as RoninGame;
		shouldReconnect = roninGame.ShouldReconnect;
		reconnectDisplay.SetActive(shouldReconnect);
		if (!shouldReconnect) {
			return;	
		}
		// The upper bound doubles with each repeated disconnect, up to 10 s. With 2 repeats,
		// maxTime is min(10, 1·4) = 4, so timer is drawn between 1 and 4 s.
		var maxTime = Mathf.Min(maxDuration, minDuration*Mathf.Pow(2,roninGame.RepeatedDisconnects));
		timer = UnityEngine.Random.Range(minDuration, maxTime);
	}

	void Update () 
	{
		if (!shouldReconnect) {
			return;
		}
		timer -= Time.deltaTime;
		// Convert.ToInt32 rounds to the nearest integer, so the scene loads once timer is 0.5 s or
		// less.
		Countdown = System.Convert.ToInt32(timer);
		if (Countdown < 1) {
			SceneManager.LoadScene("PreBootstrap");
		}
	}


}
