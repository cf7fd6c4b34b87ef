/*
 * Four PlayerFeedSubscriber subclasses each pair a category string with the event types registered
 * under it. Each constructor sets the inherited log, Category returns the category, and
 * RegisterEventHandlers declares the types through RegisterEventHandlerType. The admin and heal
 * subscribers also attach each type's static HandleEvent to EventDispatcher, while the home and
 * march subscribers only register their types.
 */
using GameClient;
using Turbine;
using Turbine.Logging;

public class AdminPlayerFeedSubscriber : PlayerFeedSubscriber
{
  public AdminPlayerFeedSubscriber()
  {
    // The logger is requested for the concrete subclass, so entries carry that subscriber's type.
    log = LogManager.Current.GetLogger<AdminPlayerFeedSubscriber>();
  }

  public override string Category
  {
    get { return string.Empty; }
  }

  /// <summary>
  /// Every type follows the same two steps: its type is registered, then its static HandleEvent is
  /// attached to EventDispatcher. A new admin or debug event needs both lines to be handled here.
  /// </summary>
  protected override void RegisterEventHandlers()
  {
    RegisterEventHandlerType<AdminRefreshWallet>();
    EventDispatcher.AddListener<AdminRefreshWallet>(AdminRefreshWallet.HandleEvent);

    RegisterEventHandlerType<AdminFlushCurrentReceipts>();
    EventDispatcher.AddListener<AdminFlushCurrentReceipts>(AdminFlushCurrentReceipts.HandleEvent);

    RegisterEventHandlerType<AdminRefreshItems>();
    EventDispatcher.AddListener<AdminRefreshItems>(AdminRefreshItems.HandleEvent);

    RegisterEventHandlerType<AdminRefreshBuildings>();
    EventDispatcher.AddListener<AdminRefreshBuildings>(AdminRefreshBuildings.HandleEvent);

    RegisterEventHandlerType<AdminRefreshTroops>();
    EventDispatcher.AddListener<AdminRefreshTroops>(AdminRefreshTroops.HandleEvent);

    RegisterEventHandlerType<AdminRefreshMaterials>();
    EventDispatcher.AddListener<AdminRefreshMaterials>(AdminRefreshMaterials.HandleEvent);

    RegisterEventHandlerType<AdminRefreshResearch>();
    EventDispatcher.AddListener<AdminRefreshResearch>(AdminRefreshResearch.HandleEvent);

    RegisterEventHandlerType<AdminRefreshPaperDoll>();
    EventDispatcher.AddListener<AdminRefreshPaperDoll>(AdminRefreshPaperDoll.HandleEvent);

    RegisterEventHandlerType<AdminClearProfiler>();
    EventDispatcher.AddListener<AdminClearProfiler>(AdminClearProfiler.HandleEvent);

    RegisterEventHandlerType<AdminWriteProfilerToLog>();
    EventDispatcher.AddListener<AdminWriteProfilerToLog>(AdminWriteProfilerToLog.HandleEvent);

    RegisterEventHandlerType<AdminWriteProfilerToAnalytics>();
    EventDispatcher.AddListener<AdminWriteProfilerToAnalytics>(AdminWriteProfilerToAnalytics.HandleEvent);

    RegisterEventHandlerType<DebugLogBindingInfo>();
    EventDispatcher.AddListener<DebugLogBindingInfo>(DebugLogBindingInfo.HandleEvent);

    RegisterEventHandlerType<DebugLogStyleInfo>();
    EventDispatcher.AddListener<DebugLogStyleInfo>(DebugLogStyleInfo.HandleEvent);

    RegisterEventHandlerType<DebugSelectorDeactivate>();
    EventDispatcher.AddListener<DebugSelectorDeactivate>(DebugSelectorDeactivate.HandleEvent);

    RegisterEventHandlerType<DebugLogTextureInfo>();
    EventDispatcher.AddListener<DebugLogTextureInfo>(DebugLogTextureInfo.HandleEvent);

    RegisterEventHandlerType<DebugUploadLogs>();
    EventDispatcher.AddListener<DebugUploadLogs>(DebugUploadLogs.HandleEvent);

    RegisterEventHandlerType<DebugForceDisconnect>();
    EventDispatcher.AddListener<DebugForceDisconnect>(DebugForceDisconnect.HandleEvent);
  }
}

public class HealPlayerFeedSubscriber : PlayerFeedSubscriber
{
  public HealPlayerFeedSubscriber()
  {
    log = LogManager.Current.GetLogger<HealPlayerFeedSubscriber>();
  }

  public override string Category
  {
    get { return "healing"; }
  }

  protected override void RegisterEventHandlers()
  {
    // HealComplete is the only type under the healing category, and like the admin events it gets
    // a dispatcher listener.
    RegisterEventHandlerType<HealComplete>();

    EventDispatcher.AddListener<HealComplete>(HealComplete.HandleEvent);
  }
}

public class HomePlayerFeedSubscriber : PlayerFeedSubscriber
{
  public HomePlayerFeedSubscriber()
  {
    log = LogManager.Current.GetLogger<HomePlayerFeedSubscriber>();
  }

  public override string Category
  {
    get { return "home"; }
  }

  protected override void RegisterEventHandlers()
  {
    // Only the type is registered and no listener is attached in this class; PlayerModel's
    // HandleHomeChangedFeedEvent is attached to HomeChanged through RoninFeedService.
    RegisterEventHandlerType<HomeChanged>();
  }
}

public class MarchPlayerFeedSubscriber : PlayerFeedSubscriber
{
  public MarchPlayerFeedSubscriber()
  {
    log = LogManager.Current.GetLogger<MarchPlayerFeedSubscriber>();
  }

  public override string Category
  {
    get { return "march"; }
  }

  protected override void RegisterEventHandlers()
  {
    // Both march event types are registered under the one category, again without a dispatcher
    // listener here.
    RegisterEventHandlerType<MarchChanged>();
    RegisterEventHandlerType<IncomingMarchEvent>();
  }
}
