/*
 * Abstract base for components that react to a FadeController's fade phases and re-raise them to
 * their own listeners. Init subscribes three private handlers to the controller, and each handler
 * runs the subclass's matching abstract hook and raises the matching event with this fader as
 * sender. Awake binds the serialized controller, the Controller setter rebinds to a new one, and
 * OnDestroy unbinds; Unregister is shared by all three paths.
 */
using UnityEngine;

namespace GameClient.Map
{
  /// <summary>
  /// Relays a FadeController's events: its own event fires before BeginFade and UpdateFade, but
  /// after EndFade.
  /// </summary>
  public abstract class BaseFader : MonoBehaviour, IFadeEventProvider
  {
    [SerializeField]
    private FadeController controller;

    public event System.EventHandler<FadeEventArgs> PreBeginFadeEvent;
    public event System.EventHandler<FadeEventArgs> PostEndFadeEvent;
    public event System.EventHandler<FadeEventArgs> UpdateFadeEvent;

    public FadeController Controller
    {
      get { return controller; }
      set
      {
        // Reassigning rebinds: handlers are removed from the controller now held before switching.
        Unregister();
        controller = value;
        Init();
      }
    }

    public void Awake()
    {
      Init();
    }

    public virtual void OnDestroy()
    {
      // The controller may outlive this fader, so its handlers are removed here.
      Unregister();
      PreBeginFadeEvent = null;
      PostEndFadeEvent = null;
      UpdateFadeEvent = null;
    }

    protected virtual void Init()
    {
      // Unsubscribing first keeps repeated Init calls from attaching duplicate handlers.
      Unregister();

      // With a null controller nothing is subscribed, so neither the hooks nor this fader's events
      // run until a controller is assigned.
      if (null == controller)
      { return; }

      controller.PreBeginFadeEvent += HandleBeginFade;
      controller.PostEndFadeEvent += HandleEndFade;
      controller.UpdateFadeEvent += HandleUpdateFade;
    }

    private void HandleBeginFade(object sender, FadeEventArgs eventArgs)
    {
      OnPreBeginFade(eventArgs);
      BeginFade(sender, eventArgs);
    }

    /// <summary>
    /// PostEndFadeEvent listeners run only after the subclass's EndFade has returned.
    /// </summary>
    private void HandleEndFade(object sender, FadeEventArgs eventArgs)
    {
      EndFade(sender, eventArgs);
      OnPostEndFade(eventArgs);
    }

    private void HandleUpdateFade(object sender, FadeEventArgs eventArgs)
    {
      OnUpdateFade(eventArgs);
      UpdateFade(sender, eventArgs);
    }

    private void OnPreBeginFade(FadeEventArgs eventArgs)
    {
      // Listeners get this fader as sender, while the abstract hooks get the original sender
      // unchanged.
      if (null != PreBeginFadeEvent)
      { PreBeginFadeEvent(this, eventArgs); }
    }

    private void OnPostEndFade(FadeEventArgs eventArgs)
    {
      if (null != PostEndFadeEvent)
      { PostEndFadeEvent(this, eventArgs); }
    }

    private void OnUpdateFade(FadeEventArgs eventArgs)
    {
      if (null != UpdateFadeEvent)
      { UpdateFadeEvent(this, eventArgs); }
    }

    /// <summary>
    /// Removing a C# event handler that was never added does nothing, so this is harmless on every
    /// path.
    /// </summary>
    private void Unregister()
    {
      if (null != controller)
      {
        controller.PreBeginFadeEvent -= HandleBeginFade;
        controller.PostEndFadeEvent -= HandleEndFade;
        controller.UpdateFadeEvent -= HandleUpdateFade;
      }
    }

    protected abstract void BeginFade(object sender, FadeEventArgs eventArgs);
    protected abstract void EndFade(object sender, FadeEventArgs eventArgs);
    protected abstract void UpdateFade(object sender, FadeEventArgs eventArgs);
  }
}
