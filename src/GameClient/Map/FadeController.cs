using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
  /// <summary>
  /// A FadeController for executing fade transitions between true and false over time.
  /// FadeControllers generate events for logic that wants to be aware of the transition
  /// and can provide visible fading via classes that listen for those events.
  /// </summary>
  public class FadeController : MonoBehaviour, IFadeEventProvider
  {
    #region Serialization Fields
    /// <summary>
    /// A curve representing the function of desired fade value over elapsed time.
    /// </summary>
    [SerializeField, Tooltip("The curve along which to fade in. Should start at 0 and go to 1.")]
    private AnimationCurve fadeCurve;
    #endregion

    #region Constructor Fields
    [SerializeField]
    private bool startFadedOut = true;
    #endregion

    #region Private Fields
    private FadeEventArgs fadeStatus = new FadeEventArgs();
    private float desiredFade;
    private float elapsedFadeTime;
    private float maxFadeTime;
    private Deferred fadeDeferred;
    #endregion

    #region Public Interface
    public event System.EventHandler<FadeEventArgs> PreBeginFadeEvent;
    public event System.EventHandler<FadeEventArgs> PostEndFadeEvent;
    public event System.EventHandler<FadeEventArgs> UpdateFadeEvent;

    public AnimationCurve FadeCurve
    {
      get { return fadeCurve; }
      set
      {
        fadeCurve = value;
        maxFadeTime = GetMaxFadeTime();
      }
    }

    /// <summary>
    /// Whether the controller should start faded out.
    /// </summary>
    public bool StartFadedOut
    {
      get { return startFadedOut; }
    }

    /// <summary>
    /// Promise that resolves when the fade finishes.
    /// A single deferred is used for all fade events.
    /// </summary>
    public Deferred FadeDeferred
    {
      get { return fadeDeferred; }
      set
      {
        fadeDeferred = value;
        // The component updates only while a deferred exists, so Update stops once a fade
        // completes.
        enabled = FadeDeferred != null;
      }
    }
    #endregion

    #region Monobehavior
    public void Awake()
    {
      Init();
    }

    private void Init()
    {
      maxFadeTime = GetMaxFadeTime();
    }

    private void Start()
    {
      if (!StartFadedOut)
      { return; }

      if (!FadeInProgress())
      {
        Fade(show: false);
        EndFade();
      }
    }

    public void OnDestroy()
    {
      PreBeginFadeEvent = null;
      PostEndFadeEvent = null;
      UpdateFadeEvent = null;
    }

    public bool FadeInProgress()
    {
      return (null != FadeDeferred) && FadeDeferred.Promise.IsPending;
    }

    public IPromise Fade(bool show)
    {
      float desiredFadeValue = show ? 1.0f : 0.0f;
      // Already at the target value, nothing fires and the returned promise is already complete.
      if (fadeStatus.CurrentFade == desiredFadeValue)
      { return Promise.Success; }

      bool fadeInProgress = FadeInProgress();
      // A fade in progress is resolved and reversed from its current time instead of restarting at
      // the curve end.
      if (fadeInProgress)
      { FadeSucceeded(); }

      FadeDeferred = new Deferred();
      try
      {
        desiredFade = show ? 1.0f : 0.0f;
        if (!fadeInProgress)
        {
          OnPreBeginFade();
          // Fade-in walks the curve forward from 0, fade-out backward from its last key time.
          elapsedFadeTime = show ? 0.0f : maxFadeTime;
          UpdateCurrentFade();
        }
      }
      catch (System.Exception ex)
      {
        FadeFailed(ex);
        return Promise.FromException(ex);
      }

      return FadeDeferred != null ? FadeDeferred.Promise : Promise.Success;
    }

    public void EndFade()
    {
      if (null == FadeDeferred)
      { return; }

      fadeStatus.CurrentFade = desiredFade;
      OnPostEndFade();

      if (FadeDeferred.Promise.IsPending)
      { FadeSucceeded(); }
    }

    private void OnPreBeginFade()
    {
      if (null != PreBeginFadeEvent)
      { PreBeginFadeEvent(this, fadeStatus); }
    }

    private void OnPostEndFade()
    {
      if (null != PostEndFadeEvent)
      { PostEndFadeEvent(this, fadeStatus); }
    }

    private void FadeSucceeded()
    {
      if (FadeDeferred == null)
      {
        return;
      }

      FadeDeferred.Succeed();
      FadeDeferred = null;
    }

    private void FadeFailed(System.Exception ex)
    {
      if (FadeDeferred == null)
      {
        return;
      }

      FadeDeferred.Fail(ex);
      try
      {
        EndFade();
      }
      finally
      {
        FadeDeferred = null;
      }
    }

    private void Update()
    {
      try
      {
        if (!FadeInProgress())
        {
          return;
        }

        // Time runs forward toward a higher target and backward toward a lower one, so one curve
        // serves both directions.
        elapsedFadeTime += Time.deltaTime * ((desiredFade > 0.0f) ? 1.0f : -1.0f);
        UpdateCurrentFade();
      }
      catch (System.Exception ex)
      {
        FadeFailed(ex);
        throw ex;
      }
    }

    private void UpdateCurrentFade()
    {
      // Leaving the curve's time range finishes the fade and snaps to the exact target value.
      if (elapsedFadeTime < 0.0f || elapsedFadeTime > maxFadeTime)
      {
        EndFade();
        return;
      }

      fadeStatus.CurrentFade = Mathf.Clamp(fadeCurve.Evaluate(elapsedFadeTime), 0.0f, 1.0f);
      OnUpdateFade();
    }

    private void OnUpdateFade()
    {
      if (null != UpdateFadeEvent)
      { UpdateFadeEvent(this, fadeStatus); }
    }

    private float GetMaxFadeTime()
    {
      if (null == fadeCurve)
      { return 0.0f; }

      // The fade length is the last key's time; a curve with no keys makes this index -1 and
      // throw.
      return fadeCurve[fadeCurve.length - 1].time;
    }
    #endregion
  }
}
