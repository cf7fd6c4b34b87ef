/*
 * On start, replaces the current scene with Intro until IntroController reports it complete, and
 * with Bootstrap after that.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class LoadBootstrapScene : MonoBehaviour 
{
	private void Start()
	{
		if (!IntroController.IsComplete)
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Intro", LoadSceneMode.Single);
		else
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Bootstrap", LoadSceneMode.Single);
	}
}
