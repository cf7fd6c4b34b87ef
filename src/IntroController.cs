/*
 * Runs the intro scene. Start additively loads the "Bootstrap" scene, waits one second after the
 * load completes, and fires the animator's "continue" trigger. IntroComplete resolves the deferred
 * behind IntroCompletionPromise, saves a completion flag to PlayerPrefs and destroys
 * destroyTarget. The static _current lets other code reach the promise; when no instance is alive,
 * the promise returned is already successful.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Turbine.Threading.Deferrable;

/// <summary>
/// Responsible for loading the bootstrapper from the intro scene and unloading the intro scene afterward.
/// </summary>
public class IntroController : MonoBehaviour
{
    private static readonly string INTRO_COMPLETE = "IntroComplete";

    /// <summary>
    /// The instance of this class that is in the scene.
    /// </summary>
    private static IntroController _current = null;

    [SerializeField]
    private GameObject destroyTarget;

    private Deferred introCompleteDeferred;
    public static IPromise IntroCompletionPromise
    {
        get
        {
            // With no live intro, or before Awake has created the deferred, callers get an
            // already-succeeded promise and do not wait.
            if (_current == null || _current.introCompleteDeferred == null)
                return Promise.FromSuccess();

            return _current.introCompleteDeferred.Promise;
        }
    }

    private Animator introAnimator;

    private void Awake()
    {
        _current = this;
        introCompleteDeferred = new Deferred();
    }

    private void Start()
    {
        introAnimator = GetComponent<Animator>();
        LoadBootstrapper();
    }

    private void OnDestroy()
    {
        _current = null;
    }

    private void ContinueAfterLoad()
    {
        introAnimator.SetTrigger("continue");
    }

    public void LoadBootstrapper()
    {
        StartCoroutine(LoadBootstrapperCoroutine());
    }

    private IEnumerator LoadBootstrapperCoroutine()
    {
        // Yielding the load operation resumes the coroutine only after the Bootstrap scene has
        // finished loading.
        yield return SceneManager.LoadSceneAsync("Bootstrap", LoadSceneMode.Additive);
        yield return new WaitForSeconds(1f);
        ContinueAfterLoad();
    }

    public void IntroComplete()
    {
        introCompleteDeferred.Succeed();
        
        IsComplete = true;
        Destroy(destroyTarget);
    }

    /// <summary>
    /// Persists across sessions in PlayerPrefs, where 1 means complete. ResetIntro deletes the key,
    /// so later reads fall back to 0 and report false.
    /// </summary>
    public static bool IsComplete
    {
        get
        {
            return PlayerPrefs.GetInt(INTRO_COMPLETE, 0) == 1;
        }
        private set
        {
            PlayerPrefs.SetInt(INTRO_COMPLETE, value ? 1 : 0);
        }
    }

    public static void ResetIntro()
    {
        PlayerPrefs.DeleteKey(INTRO_COMPLETE);
    }

}
