/*
 * Keeps the client-side state of the local player and of whichever player is being viewed, and
 * calls the player info, allegiance, map and teleport services through promises whose callbacks
 * run on the injected Unity task scheduler. Init must run before the player info calls, because it
 * fetches the service they use. Startup then builds MyPlayer, hooks inventory updates and syncs
 * the language. The map home is fetched through one shared in-flight promise and retried after
 * failures with a growing delay; a response without a home leads to City mode, a dialog and a
 * request for a new home. The static Current points at the last constructed instance until Dispose
 * clears it, and several handlers read through it instead of this.
 */
using GameShared;
using GameShared.Map;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared.Error;
using Turbine.ComponentModel;

namespace GameClient
{
  [Service]
  public class PlayerModel : NotificationObject, IDisposable
  {
    /// <summary>
    /// PlayerPrefs key under which the chosen marker's DataID name is stored, and from which Init
    /// reads it back.
    /// </summary>
    private const string PLAYERPREFS_MAP_MARKER = "MapMarker";

    public delegate void MyPlayerUpdate(PlayerInfo player);
    /// <summary>
    /// Raised only from Startup, after MyPlayer is built and its paper doll is filled;
    /// UpdateMyPlayerInfoDeferred changes MyPlayer in place without raising it.
    /// </summary>
    public event MyPlayerUpdate MyPlayerUpdated;

    private PlayerInfo myPlayer;
    public PlayerInfo MyPlayer
    {
      get { return myPlayer; }
      set { SetProperty(ref myPlayer, value); }
    }

    private AllegianceServiceClient.PlayerTagInfo myPlayerTag;
    public AllegianceServiceClient.PlayerTagInfo MyPlayerTag
    {
      get { return myPlayerTag; }
      set { SetProperty(ref myPlayerTag, value); }
    }

    // When our selected player changes event
    public event Action SelectedPlayerUpdatedEvent;
    // When we successfully save our banner
    public event Action SavedMyBannerEvent;


    private PlayerInfo selectedPlayer;
    /// <summary>
    /// Reading this with no selection but a loaded MyPlayer selects MyPlayer through the private
    /// setter, so even a read can raise SelectedPlayerUpdatedEvent and start an allegiance lookup.
    /// </summary>
    public PlayerInfo SelectedPlayer
    {
      get
      {
        if (selectedPlayer == null && MyPlayer != null)
          SelectedPlayer = MyPlayer;
        return selectedPlayer;
      }
      private set
      {
        SetProperty(ref selectedPlayer, value);

        if (SelectedPlayerUpdatedEvent != null)
          SelectedPlayerUpdatedEvent();

        // This re-reads SelectedPlayer, so a null value falls back to MyPlayer; if MyPlayer is
        // also null, no lookup starts.
        if (SelectedPlayer != null)
          ServiceProvider.Current.GetService<Allegiance.AllegianceModel>().SelectAllegianceDeferred(SelectedPlayer.PlayerId);
      }
    }
    /// <summary>
    /// Reads the field, not the property, so it never triggers the fallback selection; an empty
    /// selection counts as the local player, and otherwise the id is compared with the account's
    /// player id rather than MyPlayer's.
    /// </summary>
    public bool SelectedPlayerIsMe { get { return selectedPlayer == null || selectedPlayer.PlayerId.Equals(AccountService.PlayerId); } }

    /// <summary>
    /// Needs MyPlayer and BannerCamera to be set; the five banner fields are copied onto MyPlayer's
    /// banner description, a snapshot is taken, and then SavedMyBannerEvent fires, with no service
    /// call made here.
    /// </summary>
    public void SetMyBanner( BannerDesc bannerDescription )
    {
      BannerDesc desc = MyPlayer.BannerDescription;
      desc.Background = bannerDescription.Background;
      desc.Sigil = bannerDescription.Sigil;
      desc.ColorPrimary = bannerDescription.ColorPrimary;
      desc.ColorSecondary = bannerDescription.ColorSecondary;
      desc.ColorSigil = bannerDescription.ColorSigil;

      BannerCamera.TakeSnapshot();

      if (SavedMyBannerEvent != null)
        SavedMyBannerEvent();
    }

    MapServiceClient.MapHome mapHome;
    public MapServiceClient.MapHome MapHome
    {
      get { return mapHome; }
      set { SetProperty(ref mapHome, value); }
    } 

    long mapId;
    public long MapId
    {
      get { return mapId; }
      set { SetProperty(ref mapId, value); }
    }

    private BannerCamera bannerCamera;
    public BannerCamera BannerCamera
    {
      get { return bannerCamera; }
      set { bannerCamera = value; }
    }

    private MapMarker mapMarker;
    /// <summary>
    /// The marker shown for the player's home; a marker chosen by the player is remembered in
    /// PlayerPrefs.
    /// </summary>
    public MapMarker MapMarker
    {
      get { return mapMarker; }
      set
      {
        // The preference is written only when the marker actually changes and is not null, so
        // setting null leaves the last saved name in PlayerPrefs.
        if (SetProperty(ref mapMarker, value) && value != null)
        {
          PlayerPrefs.SetString(PLAYERPREFS_MAP_MARKER, value.DID.Name);
        }
      }
    }

    public PlayerFeedSubscriber PlayerFeed { get; private set; }

    protected ILogger Log { get; private set; }
    protected IUnityTaskScheduler TaskScheduler { get; private set; }
    protected IAccountService AccountService { get; private set; }
    protected GamePlayerInfoServiceClient.GamePlayerInfoService GamePlayerInfoService { get; private set; }
    /// <summary>
    /// Assigned by the constructor, so the most recently built instance wins; Dispose sets it back
    /// to null.
    /// </summary>
    public static PlayerModel Current { get; set; }

    public PlayerModel(ILogManager logManager, IUnityTaskScheduler taskScheduler, IAccountService accountService, AnalyticsManager analyticsManager)
    {
      Current = this;
      TaskScheduler = taskScheduler;
      AccountService = accountService;
      Log = logManager.GetLogger<PlayerModel>();

      // The handler reads PlayerModel.Current, so once Dispose clears it, events go out without
      // location fields. Positions are truncated by the int cast, so 12.7 becomes 12 and -3.4
      // becomes -3. Any exception is logged and kept from reaching the analytics sender.
      analyticsManager.SendingEvent += (s, e) =>
        {
          try
          {
            if (PlayerModel.Current != null && PlayerModel.Current.MapHome != null)
            {
              ICommonEventData eventData = e.Event as ICommonEventData;
              if (eventData != null)
              {
                eventData.loc_x = (int)PlayerModel.Current.MapHome.location.Position.x;
                eventData.loc_y = (int)PlayerModel.Current.MapHome.location.Position.y;
                eventData.loc_k = PlayerModel.Current.MapId;
              }
            }
          }
          catch(Exception ex)
          {
            Log.Error(ex.ToString());
          }
        };
    }

    /// <summary>
    /// Works on PlayerModel.Current rather than this. Viewing yourself (no id, or your own id)
    /// gives the panel MyPlayer as its data context at once and selects synchronously; another id
    /// leaves the data context unset and pushes the panel with the pending fetch promise.
    /// </summary>
    public void ViewPlayerProfile(Guid? player)
    {
      PlayerModel playerModelInstance = PlayerModel.Current;

      // && binds tighter than ||, so this throws when MyPlayer is not loaded, or when there is
      // neither an id nor a current instance.
      if(!player.HasValue && playerModelInstance == null || playerModelInstance.MyPlayer == null)
        throw new NullReferenceException("Attempting to view player, but no player GUID can be found.");
      
      IPromise promise;
      PanelOptions options = new PanelOptions()
      {
        panelType = PanelType.PlayerProfile,
      };

      if (!player.HasValue || player.Value == playerModelInstance.MyPlayer.PlayerId)
      {
        options.DataContext = playerModelInstance.MyPlayer;
        promise = playerModelInstance.SelectPlayerDeferred(playerModelInstance.MyPlayer.PlayerId);
      }
      else
      {
        promise = playerModelInstance.SelectPlayerDeferred(player.Value);
      }
      PanelViewStack rootStack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;
      rootStack.PushPanelDeferred(options, promise);
    }

    /// <summary>
    /// Must run before any method that uses GamePlayerInfoService, and it also restores the saved
    /// map marker.
    /// </summary>
    public void Init()
    {
      GamePlayerInfoService = ServiceProvider
          .Current
          .GetRequiredService<GamePlayerInfoServiceClient.GamePlayerInfoService>();
      LoadSelectedMapMarker();

      
    }

    /// <summary>
    /// The key is deleted before the default is assigned; if the current marker differs from the
    /// default, the MapMarker setter saves the default's name again, otherwise the key stays
    /// removed.
    /// </summary>
    public void ResetSelectedMapMarker()
    {
      PlayerPrefs.DeleteKey(PLAYERPREFS_MAP_MARKER);

      MapMarkerTable markerTable = StaticDataProvider.Get<MapMarkerTable>();
      MapMarker = markerTable.GetDefaultMapMarker();
    }
    
    /// <summary>
    /// A missing or empty preference, or a saved name whose DataID has no entry in the marker
    /// table, falls back to the table's default marker.
    /// </summary>
    private void LoadSelectedMapMarker()
    {
      string markerPrefString = PlayerPrefs.GetString(PLAYERPREFS_MAP_MARKER);

      var markerTable = StaticDataProvider.Get<MapMarkerTable>();
      if (string.IsNullOrEmpty(markerPrefString))
      {
        MapMarker = markerTable.GetDefaultMapMarker();
      }
      else
      {
        // GetOrCreate turns the stored name back into a DataID, whose numeric value keys the
        // marker table.
        var markerId = DataID.GetOrCreate(markerPrefString);
        var marker = markerTable.Get((long)markerId);

        if (marker == null)
        {
          MapMarker = markerTable.GetDefaultMapMarker();
        }
        else
        {
          MapMarker = marker;
        }
      }
    }
    
    public IPromise InitializeMyPlayerInfoDeferred()
    {
      IPromise promise = GamePlayerInfoService
                          .GetMyPlayerInfoDeferred()
                          .Then(TaskScheduler, 
                          (GamePlayerInfoServiceClient.GamePlayerInfoResponse playerInfoResponse) =>
      {
        // Startup catches and logs its own exceptions, so this promise still succeeds even if
        // building MyPlayer fails.
        Startup(playerInfoResponse);
      });
      
      return promise;
    }

    public IPromise UpdateMyPlayerInfoDeferred()
    {
      IPromise promise = GamePlayerInfoService
                          .GetMyPlayerInfoDeferred()
                          .Then(TaskScheduler, 
                          (GamePlayerInfoServiceClient.GamePlayerInfoResponse playerInfoResponse) =>
      {
        // Assumes Startup already created MyPlayer; the existing object is updated in place.
        MyPlayer.Copy(playerInfoResponse);
      });

      return promise;
    }

    public IPromise UpdateAllegianceTagInfoDeferred()
    {
      IPromise promise = ServiceProvider
                          .Current
                          .GetRequiredService<AllegianceServiceClient.AllegianceService>()
                          .GetTagInfoDeferred()
                          .Then(TaskScheduler,
                          (AllegianceServiceClient.GetTagResponse playerTagResponse) =>
                          {
                            // MyPlayer must already be loaded, because the tag is built from its
                            // PlayerId.
                            MyPlayerTag = new AllegianceServiceClient.PlayerTagInfo(MyPlayer.PlayerId, playerTagResponse);
                          });

      return promise;
    }

    public void Startup(GamePlayerInfoServiceClient.GamePlayerInfoResponse playerInfoResponse)
    {
      try
      {
        // A new PlayerInfo replaces any earlier one, so code still holding the old MyPlayer no
        // longer sees updates.
        MyPlayer = new PlayerInfo();
        MyPlayer.Init(playerInfoResponse);

        // The account's player id, when known, overrides the id on the new PlayerInfo.
        if (AccountService.PlayerId.HasValue)
        {
          MyPlayer.PlayerId = AccountService.PlayerId.Value;
        }
        
        var invCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
        // From here on, paper-doll and equipment bag changes refresh MyPlayer through
        // InventoryCache_InventoryUpdated.
        invCache.InventoryUpdated += InventoryCache_InventoryUpdated;

        ExperienceModel.Current.InitializeValues(playerInfoResponse.levels);

        // Filled before MyPlayerUpdated fires, so listeners see the paper doll already populated.
        MyPlayer.UpdatePaperDollFromCache();

        if (MyPlayerUpdated != null)
        {
          MyPlayerUpdated(MyPlayer);
        }
        
        // A response with an empty language, or one that differs from the client's current locale,
        // leads to the current locale being sent to the server; the call is not awaited, and a
        // failure is only logged.
        if (String.IsNullOrEmpty(playerInfoResponse.lang) || !playerInfoResponse.lang.Equals(LocalizationService.Current.CurrentLocale))
        {
          Log.Trace("Updating Player Locale {0}", LocalizationService.Current.CurrentLocale);
          GamePlayerInfoService
            .SetLanguageDeferred(LocalizationService.Current.CurrentLocale)
            .Then(() => { Log.Trace("Player Language Set: {0}", LocalizationService.Current.CurrentLocale); })
            .Catch((exception) => { Log.Error("Failed to set language {0}", exception.Message); });
        }
        else
        {
          Log.Trace("Language is up to date. {0}", playerInfoResponse.lang);
        }
      }
      catch (Exception ex)
      {
        Log.Error("{0}", ex);
      }
    }

    /// <summary>
    /// MyPlayer must be loaded, since its PlayerId is read first.
    /// </summary>
    public IPromise SelectPlayerDeferred(Guid playerId)
    {
      // Selecting yourself completes synchronously and returns an already-successful promise; only
      // this branch raises change notifications for SelectedPlayerIsMe.
      if (playerId == MyPlayer.PlayerId)
      {       
        RaisePropertyChanging("SelectedPlayerIsMe");
        SelectedPlayer = MyPlayer;
        RaisePropertyChanged("SelectedPlayerIsMe");

        return Promise.Success;
      }

      IPromise promise = GamePlayerInfoService
                            .GetPlayerInfoDeferred(playerId)
                            .Then(TaskScheduler, 
                            (GamePlayerInfoServiceClient.GamePlayerInfoResponse playerInfoResponse) =>
                            {                         
                              PlayerInfo resultPlayer = new PlayerInfo();
                              resultPlayer.Init(playerInfoResponse);
                              // The requested id is written onto the result, so the selection
                              // carries the id it was asked for.
                              resultPlayer.PlayerId = playerId;

                              SelectedPlayer = resultPlayer;
                            })
                            .Catch((ex) => { throw new Exception(ex.ToString()); });
      return promise;
    }

    /// <summary>
    /// Trace: the setter stores null and raises SelectedPlayerUpdatedEvent, and then its re-read
    /// selects MyPlayer through the getter, which runs the setter again. With MyPlayer loaded, the
    /// event fires twice, the allegiance lookup for MyPlayer runs twice, and MyPlayer ends up
    /// selected.
    /// </summary>
    public void ClearSelection()
    {
      SelectedPlayer = null;
    }

    public event EventHandler HomeInfoUpdatedEvent;

    /// <summary>
    /// Reading this before any fetch starts one, so callers can wait on the home without calling
    /// UpdateHomeInfoDeferred first.
    /// </summary>
    public IPromise PlayerHomePromise
    {
      get 
      {
        if (playerHomePromise == null)
          UpdateHomeInfoDeferred();
        return playerHomePromise; 
      }
    }

    /// <summary>
    /// Each HomeChanged feed event refetches the home, reusing any fetch already pending.
    /// </summary>
    private void HandleHomeChangedFeedEvent(object sender, HomeChanged data)
    {
      UpdateHomeInfoDeferred();
    }

    private void OnOwnSeatOfPowerStateChanged(DataID id)
    {
      UpdateHomeInfoDeferred();
    }

    private void InventoryCache_InventoryUpdated(object sender, InventoryUpdatedEventArgs args)
    {
      // Only paper-doll and equipment bag updates change what MyPlayer shows; other bags are
      // ignored.
      if (args.BagType == ReservedDataID.PaperDoll || args.BagType == ReservedDataID.EquipmentBag)
      {
        MyPlayer.UpdatePaperDollFromCache();
      }
    }

    /// <summary>
    /// Shared by all callers; while it is pending, UpdateHomeInfoDeferred hands it out instead of
    /// issuing another request.
    /// </summary>
    private IPromise playerHomePromise;

    public IPromise UpdateHomeInfoDeferred()
    {
      // Overlapping calls collapse into one, because a pending fetch is returned as it is.
      if (playerHomePromise != null && playerHomePromise.IsPending)
        return PlayerHomePromise;

      playerHomePromise = GetPlayerHomeDeferred()
                        .Then(() =>
                          {
                            // The owner map layer is marked dirty before listeners hear of the
                            // update.
                            DirtyPlayerMapLayer();
                            OnHomeInfoUpdated();
                          })
                        .Catch((exception) =>
                        {
                          // Start delayed retry
                          MonoBehaviourHost.Instance.StartCoroutine(UpdateHomeInfoDelayed());
                          
                          // By the time the retry starts, GetPlayerHomeDeferred's own catch has
                          // already raised getHomeFailures, so the computed delay is at least one
                          // step long.
                          if (exception is GameException<MapServiceClient.MapService.GetMapHomeStatus>)
                          {
                            GameException<MapServiceClient.MapService.GetMapHomeStatus> gameException = exception as GameException<MapServiceClient.MapService.GetMapHomeStatus>;
                            Log.Error("GameException GetMapHomeStatus = [{0}]\n{1}", gameException.status, exception);
                          }
                          else
                          {
                            Log.Error("{0}", exception);
                          }
                        });

      return PlayerHomePromise;
    }

    private void OnHomeInfoUpdated()
    {
      if (HomeInfoUpdatedEvent != null)
      {
        HomeInfoUpdatedEvent(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Success resets the failure count and applies the response on the task scheduler; failure
    /// raises the count and rethrows, so the caller's catch still runs.
    /// </summary>
    protected IPromise GetPlayerHomeDeferred()
    {
      MapServiceClient.IMapService mapClient = ServiceProvider.Current.GetRequiredService<MapServiceClient.IMapService>();

      return mapClient.GetMapHomeDeferred()
                      .Then(TaskScheduler, (response) => 
                      {
                        getHomeFailures = 0;
                        HandleMapHomeResponse(response); 
                      })
                      .Catch((ex) => 
                      {
                        // Counter for delayed retry
                        getHomeFailures++;
                        throw ex;
                      });
    }

    // Delayed update logic
    private const float getHomeDelay = 1.5f;
    /// <summary>
    /// Consecutive failed home fetches, reset to zero by any success.
    /// </summary>
    private int getHomeFailures;
    private IEnumerator UpdateHomeInfoDelayed()
    {
      // Linear backoff: after one failure the wait is 1.5 s, after two it is 3 s, after three it
      // is 4.5 s, with no cap on attempts.
      yield return new WaitForSeconds(getHomeDelay * getHomeFailures);
      UpdateHomeInfoDeferred();
    }

    private void HandleMapHomeResponse(MapServiceClient.GetMapHomeResponse homeResponse)
    {
      // When player logs in, they may not yet have a map home
      MapId = homeResponse.mapId;
      // MapHome may be null, for example right after login; it is stored as it is and handled
      // below.
      MapHome = homeResponse.home;

      // Removing before adding keeps repeated home responses from registering the feed handler
      // more than once.
      RegisterForPlayerHomeChanges();

      // Only a response without a home goes on to the relocation flow.
      if(!PlayerHomeGoneOrDestroyed(homeResponse))
        return;

      InformPlayerHomeChanged();      
    }

    /// <summary>
    /// Game mode at the moment a missing home was detected; GetNewHome reads it after the new home
    /// arrives.
    /// </summary>
    private eGameMode previousGameMode;
    private bool PlayerHomeGoneOrDestroyed(MapServiceClient.GetMapHomeResponse homeResponse)
    {
      return homeResponse.home == null;


    }

    private void InformPlayerHomeChanged()
    {
      // Captured before any transition, so it records where the player was, not City.
      previousGameMode = GameModeManager.Current.CurrentMode;
      // Outside City the scene changes to City first and the dialog waits for the transition;
      // inside City the dialog opens at once.
      if (GameModeManager.Current.CurrentMode != eGameMode.City)
      {
        SceneTransitionVisualManager.Instance
        .TransitionScenesDeferred(eGameMode.City)
        .Then(TaskScheduler, () =>
          {
            CreatePlayerHomeRelocatedDialog();
          });
      }
      else
      {
        CreatePlayerHomeRelocatedDialog();
      }
    }

    private void CreatePlayerHomeRelocatedDialog()
    {
      // Passes this class's name and the name of the GetNewHomeCommand property along with the
      // localized HOME_RELOCATED text.
      DialogUtils.InfoDialog(
        LocalizationService.Current.Get("HOME_RELOCATED"), null, typeof(PlayerModel).Name,
        "GetNewHomeCommand",
        null);
    }

    private bool PreviouslyInCityMode()
    {
      return previousGameMode == eGameMode.City;
    }

    ICommand getNewHomeCommand;
    public ICommand GetNewHomeCommand
    {
      get
      {
        if (getNewHomeCommand == null)
        {
          // Created once on first read and reused afterwards; the command argument is ignored.
          getNewHomeCommand = new RelayCommand((arg) =>
          {
            GetNewHome();
          });
        }

        return getNewHomeCommand;
      }
    }

    /// <summary>
    /// Once a new home is granted and the home refetch has started, this moves to City only if the
    /// player was not in City when the missing home was detected.
    /// </summary>
    public void GetNewHome()
    {
      HandleHomeNotFoundDeferred()
        .Then(TaskScheduler, () => 
        { 
          if (!PreviouslyInCityMode())
          {
            SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.City);
          }
        })
        .Catch((ex) => 
        { 
          Log.Error("Failed to handle the player with no home:\n{0}", ex); 
        });
    }

    IPromise newHomePromise;

    private IPromise HandleHomeNotFoundDeferred()
    {
      // An unfinished request is shared, so repeated calls reuse it; a completed one, successful
      // or not, is replaced by a fresh request.
      if (newHomePromise == null || newHomePromise.IsCompleted)
      {
        newHomePromise = RequestNewHomeDeferred()
          .Then(() => { UpdateHomeInfoDeferred(); });
      }

      return newHomePromise;
    }

    private IPromise<TeleportServiceClient.TeleportService.HomeStatus> RequestNewHomeDeferred()
    {
      var teleportServiceClient = ServiceProvider.Current
        .GetRequiredService<TeleportServiceClient.TeleportService>();

      // Asks for a new home on the current MapId.
      var homePromise = teleportServiceClient.GetNewHomeDeferred(MapId)
        .Catch((ex) =>
        {
          var gameException = (GameException<TeleportServiceClient.TeleportService.HomeStatus>)ex;

          // A handled error becomes a PlayerHasHomeError result instead of a failure, so the
          // caller's follow-up, including the home refetch, still runs; an unhandled error is
          // rethrown.
          if (gameException.TryHandle())
          {
            return TeleportServiceClient.TeleportService.HomeStatus.PlayerHasHomeError;
          }

          throw ex;
        });

      return homePromise;
    }

    private void RegisterForPlayerHomeChanges()
    {
      RoninFeedService.Current.RemoveListener<global::PlayerFeed, HomeChanged>(HandleHomeChangedFeedEvent);
      RoninFeedService.Current.AddListener<global::PlayerFeed, HomeChanged>(HandleHomeChangedFeedEvent);
    }

    private void DirtyPlayerMapLayer()
    {
      // Without a registered map presenter there is no layer to refresh, so the method returns
      // quietly.
      MapPresenter mapPresenter = ServiceProvider.Current.GetService<MapPresenter>();
      if (null == mapPresenter)
      {
        return;
      }

      mapPresenter.DirtyLayer(MapLayerType.Owner);
    }

    public void Dispose()
    {
      try
      {
        // Any exception from disposing the feed is swallowed, so Current is still cleared.
        PlayerFeed.Dispose();
      }
      catch { }

      Current = null;
    }
  }
}
