using Assets.Scripts.UI.Activities;
using FeedServiceClient;
using GameClient.Allegiance;
using GameClient.Error;
using GameClient.Map;
using GameClient.PushNotifications;
using GameClient.Rallies;
using GameClient.SeatsOfPower;
using GameClient.Tutorial;
using GameShared;
using GameShared.ClientLogic;
using GameShared.Map;
using MarchServiceClient;
using RipcordServiceClient;
using SeatOfPowerServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Turbine;
using Turbine.Assets;
using Turbine.Bindings;
using Turbine.Bindings.Diagnostics;
using Turbine.Client;
using Turbine.Client.Json;
using Turbine.Client.Xml;
using Turbine.Collections;
using Turbine.DependencyInjection;
using Turbine.Diagnostics;
using Turbine.Game;
using Turbine.IO;
using Turbine.IO.Compression;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Logging.NLog;
using Turbine.Logging.Unity;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Logs;
using Turbine.Mgp.SupportTickets;
using Turbine.Net;
using Turbine.Net.Android;
using Turbine.Platform.Android;
using Turbine.Reflection;
using Turbine.Resources;
using Turbine.Resources.Json;
using Turbine.Resources.Xml;
using Turbine.StaticResources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Diagnostics;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using Turbine.Unity.UI.Bindings;
using Turbine.WebUtils;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameClient
{
    public partial class RoninGame : GameBase, INotifyPropertyChanged
    {
        public const string NLogConfigFilename = "NLog.config";
        public const string NLogOverrideConfigFilename = "NLog-Override.config";
        public const string NLogClientConfigFilename = "NLog-Client.config";
        public const string NLogEnvironmentConfigFilename = "NLog-Environment.config";
        public const string NLogDevEnvironmentConfigFilename = "NLog-Dev.config";
        public const string NLogProdEnvironmentConfigFilename = "NLog-Prod.config";

        private const string TestEnvironmentNameOverride = "test_environment_name_override";
        private const string TestEnvironmentHostOverride = "test_environment_host_override";

        private static readonly ProfileRegionId LaunchToCurtainRiseProfileId = ProfileRegionId.Create<RoninGame>("LaunchToCurtainRise");
        private static readonly ProfileRegionId GameLoadProfileId = ProfileRegionId.Create<RoninGame>("GameLoad");
        private static readonly ProfileRegionId GameLoadInitializationProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.Initialization");
        private static readonly ProfileRegionId GameLoadLocalizationProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.Localization");
        private static readonly ProfileRegionId GameLoadLoadInitializationBundlesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.LoadInitializationBundles");
        private static readonly ProfileRegionId GameLoadPreloadProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.Preload");
        private static readonly ProfileRegionId GameLoadIntroProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.Intro");
        private static readonly ProfileRegionId GameLoadRipcordOverrideID = ProfileRegionId.Create<RoninGame>("GameLoad.RipcordOverride");
        private static readonly ProfileRegionId GameLoadLoadingProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.Loading");
        private static readonly ProfileRegionId GameLoadFtueProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.FTUE");
        private static readonly ProfileRegionId GameLoadFtueBundlesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.FTUE.Bundles");
        private static readonly ProfileRegionId GameLoadFtueLoadProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.FTUE.Load");
        private static readonly ProfileRegionId GameLoadFtueStartedProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.FTUE.Started");
        private static readonly ProfileRegionId GameLoadCityProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City");
        private static readonly ProfileRegionId GameLoadCityPreloadProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.PreLoad");
        private static readonly ProfileRegionId GameLoadCityInstantiatePlayerProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.PreLoad.1.InstantiatePlayer");
        private static readonly ProfileRegionId GameLoadCityInitializeServicesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.PreLoad.1.InitializeServices");
        private static readonly ProfileRegionId GameLoadCityBundlesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.PreLoad.2.Bundles");
        private static readonly ProfileRegionId GameLoadCityPreloadPanelsProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.PreLoad.2.PreloadPanels");
        private static readonly ProfileRegionId GameLoadCityLoadProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load");
        private static readonly ProfileRegionId GameLoadCityLoadSceneProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.1.Scene");
        private static readonly ProfileRegionId GameLoadCityLoadServerRequirementsProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.2.LoadServerRequirements");
        private static readonly ProfileRegionId GameLoadCityLoadServerRequirementsPlayerInfoProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.2.LoadServerRequirements.PlayerInfo");
        private static readonly ProfileRegionId GameLoadCityLoadServerRequirementsPropertiesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.2.LoadServerRequirements.Properties");
        private static readonly ProfileRegionId GameLoadCityLoadServerRequirementsQuestsProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.2.LoadServerRequirements.Quests");
        private static readonly ProfileRegionId GameLoadCityPreloadPanelInstancesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.3.PreloadPanelInstances");
        private static readonly ProfileRegionId GameLoadCityCityWarmupDeferredProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.City.Load.4.CityWarmupDeferred");
        private static readonly ProfileRegionId GameLoadLoadRemainingGameModesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.LoadRemainingGameModes");
        private static readonly ProfileRegionId GameLoadGCProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.GC");
        private static readonly ProfileRegionId GameLoadUnloadPreGameScenesProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.UnloadPreGameScenes");
        private static readonly ProfileRegionId GameLoadLoadStaticDataProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.LoadStaticData");
        private static readonly ProfileRegionId GameLoadSetStaticDataVersionProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.SetStaticDataVersion");
        private static readonly ProfileRegionId GameLoadOnGameLoadCompleteProfileId = ProfileRegionId.Create<RoninGame>("GameLoad.OnGameLoadComplete");

        private static readonly ProfileRegionId BackgroundLoadRemainingStaticDataProfileId = ProfileRegionId.Create<RoninGame>("Game.Background.LoadRemainingStaticData");

        private const string loadRequiredPromiseCategory = "Requirement";
        private const string loadLazyPromiseCategory = "Lazy";

        private const int LoadingTimeout = 180;  // 3 minute
        private const int ReloadAfterIdleSeconds = 0;
        private const string DIALOG_BOX_TAG = "PreGameDialogBox";

        private static Regex logNameRegex = new Regex(@"([\w\.]+)\.\d+");
        private const string QUIT = "CLIENT_QUIT_WITHOUT_UPDATE";
        private const string UPDATE_AVAILABLE_TITLE = "UPDATE_AVAILABLE_TITLE";
        private const string UPDATE_REQUIRED_TITLE = "UPDATE_REQUIRED_TITLE";
        private const string DISABLED_VERSION = "DISABLED_VERSION";
        private const string UPDATE = "CLIENT_DO_UPDATE";
        private const string CLIENT_OUT_DATED = "CLIENT_OUT_DATED";
        private const string CLIENT_CONTINUE_WITHOUT_UPDATE = "CLIENT_CONTINUE_WITHOUT_UPDATE";

        private ILogger Log;
        private ILogger PerformanceLog;
        private LoadingState currentLoadState;
        private const string fallbackDiscoReason = "Unknown Error";
        private string disconnectReason;
        private string configurationPath;
        private DateTime sessionStartTime = DateTime.MinValue;

        private const int DisconnectCountTolerance = 6;
        private static int repeatedDisconnects;
        public bool gameLoadSuccess = false;
        public Dictionary<string, IPromise> executedRequirements = new Dictionary<string, IPromise>();
        private DateTime pausedTimestamp;
        private IPromise localizationInitializationPromise;

        private IDisposable launchToCurtainRiseProfileCapture;
        private float sendProfileAnalyticsDiceRoll;

        private IPromise cityBundlePromise;
        private WaitForSeconds postFTUEStartDelay = new WaitForSeconds(0.5f);

        public RoninGame()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private IAccountService AccountService { get; set; }
        private IProfiler Profiler { get; set; }
        private LoadingProgressService LoadingProgressService { get; set; }
        private NetworkAvailabilityMonitor NetworkMonitor { get; set; }

        public LoadingState CurrentLoadState
        {
            get
            {
                return currentLoadState;
            }

            private set
            {
                currentLoadState = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentLoadState"));
                }

                Log.Info("LOAD: Entered state {0}", currentLoadState);
            }
        }

        public string DisconnectedReason
        {
            get
            {
                return this.disconnectReason;
            }

            private set
            {
                this.disconnectReason = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisconnectedReason"));
                }
            }
        }

        public bool ShouldReconnect
        {
            // Reconnecting is allowed while fewer than 6 disconnects have happened in a row. The
            // counter is static, so it survives a new game instance. It is reset only when the
            // curtain rises after a successful load.
            get { return RoninGame.repeatedDisconnects < RoninGame.DisconnectCountTolerance; }
        }

        public int RepeatedDisconnects
        {
            get
            {
                return RoninGame.repeatedDisconnects;
            }
        }

        private IAssetBundleManager AssetBundleManager { get; set; }

        public string ConfigurationPath
        {
            get
            {
                if (this.configurationPath == null)
                {
                    this.configurationPath = Path.Combine(this.UnityEnvironment.PersistentDataPath, "Configuration");
                    DirectoryUtils.EnsureDirectory(this.ConfigurationPath);
                }

                return this.configurationPath;
            }
        }

        public DateTime SessionStartTime
        {
            get
            {
                return this.sessionStartTime;
            }
        }

        protected override void ConfigureServices(Turbine.DependencyInjection.IServiceCollection services)
        {
            // A low background loading priority keeps asynchronous asset loads from taking frame
            // time during the load.
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            this.sessionStartTime = DateTime.Now;

            // Override promise configuration to ensure failues are always handled
            Promise.UnhandledFailure += (object s, UnhandledFailureEventArgs e) =>
                {
                    Log.Error("Unhandled promise exception: {0}", e.Exception);
                };

            StringLookup.Locator = () => StringLookup.InterningLookup;

            base.ConfigureServices(services);
            services.AddSingleton<RoninGame>(this);

            // ErrorHandlers
            services.AddErrorDisplays();
            services.AddErrorHandlers();

            // Resources
            services.AddResourceDatabase();
            services.AddResourceManager((sp, options) =>
            {
                ClientBootstrapper clientBootstrapper = sp.GetRequiredService<ClientBootstrapper>();
                options.ResourceProvider = clientBootstrapper.ResourceProvider;
            });

            services.AddResourceResidencyManager(options =>
            {
                // Resources are made resident in the background only on a local area network
                // connection, and never before UnityEnvironment exists.
                options.AllowBackgroundMakeResident = () => this.UnityEnvironment != null && this.UnityEnvironment.NetworkReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
            });

            // Platform services
            services.AddSingleton<IResourcePackExtractor, AndroidClientResourcePackExtractor>();
            services.AddSingleton<IFileReader, Turbine.IO.Android.FileUtils>();

            // Bootstrapper
            services.AddClientBootstrapperOptionsXmlFormat();
            services.AddClientBootstrapper(this.ConfigureClientBootstrapper);

            // Asset bundles
            services.AddAssetBundleLoader();
            services.AddAssetLoader();
            services.AddAssetBundleManager();
            services.AddAssetLoadingTracker();

            AndroidProcessInfo processInfo = new AndroidProcessInfo();
            services.AddSingleton<IProcessInfo>(processInfo);
            services.AddClientBootstrapperDependencyManager();

            // Logging
            this.ConfigureLogging(services);

            // service events
            this.ConfigureWebRequestFactory(services);

            // REST Services
            services.AddRemoteServices();

            // Primary Game Elements
            services.AddItemTypes();

            services.AddSingleton<PanelViewService>();

            // Game services
            services.AddInitializedService<NodeFinderService>();

            // Battles Caches
            services.AddInitializedService<MyMarchesCache>();
            services.AddSingleton<IncomingMarchesCache>();
            services.AddInitializedService<MarchMapObjectCache>();

            // PvP Offense
            services.AddSingleton<FeedbackPriorityQueue>();

            // ChatModel
            services.AddInitializedService<ChatModel>();

            // MessageCenter
            services.AddInitializedService<MessageCenter>();

            // Tutorials
            services.AddInitializedService<TutorialService_V1>();
            services.AddSingleton<TutorialService>();
            services.AddSingleton<TutorialLogicInjection>();
            services.AddProxy<IConditionGameLogicLocator, TutorialLogicInjection>();
            services.AddInitializedService<TutorialTriggerService>();
            services.AddInitializedService<TutorialProgressToDisk>();

            // Game Models
            services.AddProxy<IResyncable, MarchMapObjectCache>();
            services.AddProxy<IResyncable, MyMarchesCache>();
            services.AddProxy<IResyncable, FeedbackPriorityQueue>();
            services.AddProxy<IResyncable, ChatModel>();
            services.AddProxy<IResyncable, QuestModel>();
            services.AddProxy<IResyncable, PropertyModel>();

            services.AddGameModeManager();

            services.AddAvroSchemaService();
            services.AddDataIDService();
            services.AddCurrencyModel();
            services.AddMapSearchCache();
            services.AddInitializedService<BuildingModel>();
            services.AddInitializedService<ItemModel>();
            services.AddInitializedService<BoostModel>();

            services.AddSingleton<QuestModel>();
            services.AddInitializedService<PowerModel>();
            services.AddSingleton<ExperienceModel>();
            services.AddSingleton<LiegeFinderService>();
            services.AddInitializedService<SeatsOfPowerModel>();
            services.AddInitializedService<RoninFeedService>();
            services.AddInitializedService<PropertyModel>();
            services.AddInitializedService<RallyModel>();
            services.AddInitializedService<RallyFeedEventSubscribers>();
            services.AddSingleton<DailyRewardModel>();
            services.AddSingleton<RipcordModel>();

            services.AddCreateMarchUtils();

            services.AddSingleton<InventoryCache>();

            services.AddSingleton<ResearchModel>();
            services.AddSingleton<ResearcherModel>();
            services.AddSingleton<PlayerModel>();
            services.AddSingleton<BuildingSelectionService>();
            services.AddSingleton<MapSelectionModel>();
            services.AddSingleton<AdvancedTeleportModel>();
            services.AddSingleton<AllegianceModel>();
            services.AddSingleton<OfferModel>();
            services.AddSingleton<AudioService>();

            services.AddSingleton<SpriteCache>();
            services.AddSingleton<ChatFeed>();
            services.AddInitializedService<ArmyModel>();
            services.AddInitializedService<ReferralModel>();

            services.AddSingleton<LocalizationService>(LocalizationService.Current);
            services.AddInitializedService<EquipmentModel>();
            services.AddSingleton<MaterialModel>();
            services.AddSingleton<ShrineWishModel>();
            services.AddSingleton<TroopLookupService>();
            services.AddSingleton<NodeTypeLookupService>();
            services.AddSingleton<CombatMapModel>();
            services.AddSingleton<SupportTicketService>();

            services.AddSingleton<PaperDollModel>();
            services.AddMapPresentationService();
            services.AddSingleton<StoreService>();

            if (UnityEngine.Debug.isDebugBuild)
            {
                services.AddSingleton<IMapProfiler>(new MapProfiler());
            }

            services.AddSingleton<HealingModel>();
            services.AddSingleton<StaminaModel>();
            services.AddSingleton<StyleSheetLocalizerCacheService>();
            services.AddSingleton<BuilderModel>();
            services.AddSingleton<FTUEModel>();

            services.AddSingleton<MapObjectMetadataCache>();
            services.AddSingleton<MarchMetadataCache>();
            services.AddInitializedService<ReinforcementModel>();
            services.AddSingleton<FilteredGraphicRaycasterService>();
            services.AddInitializedService<CityDefenseModel>();
            services.AddSingleton<SocialManagerService>();

            // ReSyncService needs to be registered last if services you need
            // to resync need to be added before it.
            services.AddSingleton<ResyncService>();

            services.AddSingleton<ActivitiesModel>();
            services.AddSingleton<MtxOfferModel>();
            services.AddInitializedService<IapService>();
            services.AddInitializedService<InterstitialModel>();
            services.AddSingleton<CameraTargetTextureLookupService>();
            services.AddSingleton<CameraCollectionService>();
            services.AddLoginDataProvider();
            services.AddStaticDataProvider<GameStaticDataProvider>();
            services.AddValueOwner<CombatMapWorldUIOwner>();
            services.AddSingleton<LevelIndicatorPool>();
            services.AddSingleton<NameIndicatorPool>();
            services.AddSingleton<FireVfxPool>();
            services.AddSingleton<BannerIndicatorPool>();
            services.AddSingleton<ResourceOwnerIndicatorPool>();
            services.AddSingleton<MarchPawnPool>();
            services.AddSingleton<AllegianceShieldVfxPool>();
            services.AddSingleton<PeaceShieldVfxPool>();

            services.AddSingleton<DateTimeService>();
            services.AddProxy<IDateTimeProvider, DateTimeService>();
            // The seed is the low 32 bits of the current ticks, so each launch gets a different
            // random sequence.
            services.AddSystemRandom((int)DateTime.UtcNow.Ticks);
            services.AddSingleton<LoadingProgressService>();
            services.AddSingleton<NetworkAvailabilityMonitor>();

            services.AddInitializedService<RateAppModel>();

            services.AddInitializedService<NotificationService>();

            services.AddAndroidAppInfoProvider();

            services.AddSingleton<RStarTreeConfig>(new RStarTreeConfig());

            this.ConfigureAnalytics(services);

            // The profiler is registered after everything else, and the memory profiler shares the
            // same process info instance as IProcessInfo.
            services.AddSingleton<IProfiler>(new ProfilerList(new PerformanceProfiler(), new MemoryProfiler(processInfo)));
        }

        private string[] GetObbPaths() {
          using (var unityPlayer = new AndroidJavaClass("android.os.Environment"))
          {
            // This returns no paths when external storage is not mounted or the package's obb
            // folder is missing.
            if (unityPlayer.CallStatic<string>("getExternalStorageState") != "mounted") {
              return ArrayUtils<string>.Empty;
            }
            using (var dir = unityPlayer.CallStatic<AndroidJavaObject>("getExternalStorageDirectory")) {
              string root = dir.Call<string>("getPath");
              string bundlePath = PathUtils.Combine(root, "Android", "obb", Application.bundleIdentifier);
              if (!Directory.Exists(bundlePath)) {
                return ArrayUtils<string>.Empty;
              }
              string packageName = string.Empty;
              int versionCode = 0;
              using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
              {
                var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
                packageName = activity.Call<string>("getPackageName");
                var packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
                var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
                // The obb names embed the installed versionCode, so only expansion files that
                // match this build are picked up.
                versionCode = packageInfo.Get<int>("versionCode");
              }
              var mainPath = string.Format("{0}/main.{1}.{2}.obb", bundlePath, versionCode, packageName);
              var patchPath = string.Format("{0}/patch.{1}.{2}.obb", bundlePath, versionCode, packageName);
              List<string> obbFilePaths = new List<string>();
              // Main comes before patch in the list, and a file that does not exist is left out.
              if(File.Exists(mainPath))
              {
                obbFilePaths.Add(mainPath);
              }
              if (File.Exists(patchPath))
              {
                obbFilePaths.Add(patchPath);
              }
              return obbFilePaths.ToArray();
            }
          }
        }

        private void ConfigureClientBootstrapper(ClientBootstrapperOptions options)
        {
          // The binary version picks both the format and the versioned filename, so the two must
          // stay the same index.
          int resourceBinaryVersion = 2;
          options.RemoteResourceDatabaseFormat = AssetBinaryFormats.ResourceDatabaseVersions[resourceBinaryVersion];
          options.RemoteResourceDatabaseFilename = AssetBinaryFormats.GetDatabaseFilenameWithVersion(options.RemoteResourceDatabaseFilename, resourceBinaryVersion);

          options.ResourceDatabaseFormatResolver = AssetBinaryFormats.DetectDatabaseFormat;
          options.EmbeddedResourcePacks = new List<string>
          {
              PathUtils.Combine(Application.streamingAssetsPath, "Generated", "Resources.zip"),
          };
          // add paths to obb files here since the merged main database references the main obb and patch obb
          options.EmbeddedResourcePacks.AddRange(GetObbPaths());
          int stateBinaryVersion = 2;
          options.StaticResourceDatabaseFormat = StaticResourceBinaryFormats.ResourceDatabaseVersions[stateBinaryVersion];
          options.StaticResourceDatabaseFilename = StaticResourceBinaryFormats.GetFilenameWithVersion(options.StaticResourceDatabaseFilename, stateBinaryVersion); //If we're out of alignment here AssetLocator will fail.
          string buildMapExtension = Path.GetExtension(options.BuildMapFilename);
          // Extensions are compared exactly and case-sensitively. Any extension other than ".xml"
          // or ".json" leaves the format null.
          options.BuildMapFormat = buildMapExtension.Equals(".xml") ? ClientXmlFormats.BuildMap : buildMapExtension.Equals(".json") ? ClientJsonFormats.BuildMap : null;

          string environmentExtension = Path.GetExtension(options.BuildEnvironmentFilename);
          options.BuildEnvironmentFormat = environmentExtension.Equals(".xml") ? ClientXmlFormats.Environment : environmentExtension.Equals(".json") ? ClientJsonFormats.Environment : null;

          string metadataExtension = Path.GetExtension(options.ResourceDatabaseMetadataFilename);
          options.ResourceDatabaseMetadataFormat = metadataExtension.Equals(".xml") ? ResourceXmlFormats.ResourceDatabaseMetadata : metadataExtension.Equals(".json") ? ResourceJsonFormats.ResourceDatabaseMetadata : null;

          if (options.Version.Equals("0.0.0.0"))
          {
            options.Version = AppInfo.Version.FullVersionString;
          }

          string mgpInABoxPath = PathUtils.Combine(Application.persistentDataPath, "mgp-in-a-box.txt");
          if (File.Exists(mgpInABoxPath))
          {
            string[] lines = File.ReadAllLines(mgpInABoxPath);
            if (lines.Length == 1)
            {
              options.EnvironmentNameOverride = "mgp-in-a-box";
              options.EnvironmentHostOverride = lines[0].Trim();
              options.Version = "1.0.0.0";
            }
          }
        }

        private void ConfigureWebRequestFactory(IServiceCollection serviceCollection)
        {
            serviceCollection.AddAndroidWebRequestFactory((AndroidWebRequestFactoryOptions options) =>
            {
                options.NativeResponseBufferLength = 4096;
            });
        }

        private void ConfigureAnalytics(IServiceCollection services)
        {
            services.AddAnalytics(options => {
                options.SendingEvent += (object s, AnalyticsSendEventArgs e) =>
                {
                    if (e.Event == null)
                    {
                        return;
                    }

                    ICommonEventData commonEventData = e.Event as ICommonEventData;
                    if (commonEventData != null)
                    {
                        commonEventData.client_timestamp = AnalyticEventUtils.ConvertToMillisSinceEpoch(DateTime.UtcNow);
                        // Events sent before login carry "<<Unset>>" instead of an empty GUID.
                        Guid playerGuid = AccountService.PlayerId.HasValue ? AccountService.PlayerId.Value : Guid.Empty;
                        commonEventData.user_id = playerGuid != Guid.Empty ? playerGuid.ToString() : "<<Unset>>";
                        // Each event takes the next dedupe index, so resent events can be told
                        // apart from new ones.
                        commonEventData.dedupe_index = AnalyticEventUtils.RetrieveAndIncrementDedupeIndex();

                        // Sets these values to ensure we always have a value.
                        // They will be overridden by the game state if they can.
                        commonEventData.player_vip_level = 1;
                        commonEventData.vip_active = false;
                        commonEventData.lord_level = 1;
                        commonEventData.player_power = 0;

                        // Each lookup has its own try block, so one failing model keeps its
                        // default while the other fields still fill in.
                        try
                        {
                            // Best effort to get this value without crashing
                            commonEventData.sop_name = string.Empty;
                            AllegianceModel allegianceModel = this.GetService<AllegianceModel>();
                            if (allegianceModel.MyAllegiance != null && allegianceModel.MyAllegiance.HasSeatsOfPower)
                            {
                                SeatOfPowerObject sopObject = allegianceModel.MyAllegiance.GetPlayerOwnedSeatOfPower(playerGuid);
                                if (sopObject != null)
                                {
                                    commonEventData.sop_name = sopObject.ID.Name;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to get seat of power when writing common event data.\n{0}", ex);
                        }

                        // If the bootstrapper has no environment yet, the version fields stay
                        // unset and only a warning is logged.
                        ClientBootstrapper clientBootstrapper = this.GetService<ClientBootstrapper>();
                        try
                        {
                            commonEventData.build_version = clientBootstrapper.Options.Version;
                            commonEventData.data_version = clientBootstrapper.StaticResourceUri.ToString();
                        }
                        catch (Exception ex) {
                            Log.Warn("Failed to get build version or static data version when writing common event data.\n{0}", ex);
                        }

                        try
                        {
                            commonEventData.lord_level = this.GetService<ExperienceModel>().DisplayXP.Level;
                        }
                        catch(Exception ex)
                        {
                            Log.Warn("Failed to get lord level value from ExperienceModel when writing common event data.\n{0}", ex);
                        }

                        try
                        {
                            commonEventData.player_power = this.GetService<PowerModel>().DisplayedPower;
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to get power value from PowerModel when writing common event data.\n{0}", ex);
                        }
                    }
                };
            });

            services.AddLoggingAnalyticsEventTarget("Analytics");

            services.AddClientBootstrapperDependentService<ManagedTurbineEventIngestionPlugin>();
            services.AddClientBootstrapperDependentService<ManagedAdjustPlugin>();
            services.AddClientBootstrapperDependentService<ManagedSwrvePlugin>();
            services.AddSingleton<AnalyticStats>();
        }

        private void ExtractNlogConfigFile(string sourcePath, string targetPath)
        {
            // Streaming assets live inside the APK, so they are read through the jar rather than
            // as plain files.
            using (Stream sourceStream = Jar.Open(sourcePath))                                      // Android Apks are jars
            using (FileStream destinationStream = File.Open(targetPath, FileMode.Create, FileAccess.Write))
            {
                sourceStream.StreamTo(destinationStream);
            }
        }

        private void EnsureNlogConfigStub(string filename)
        {
            string targetPath = PathUtils.Combine(this.ConfigurationPath, filename);
            // Stubs are written only when missing, so edits to these files survive restarts.
            if (File.Exists(targetPath))
            {
                return;
            }

            UnityEngine.Debug.LogFormat("Creating nlog configuration stub at {0}", targetPath);
            // The stub is an empty nlog element with autoReload, so the file can be filled in
            // later without a restart.
            string contents = @"
<?xml version=""1.0"" encoding=""utf-8"" ?>
<nlog
  xmlns=""http://www.nlog-project.org/schemas/NLog.xsd""
  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
  internalLogToConsole=""true""
  autoReload=""true""
>
</nlog>
";
            File.WriteAllText(targetPath, contents);
        }

        protected void ConfigureLogging(IServiceCollection services)
        {
            string configurationFile = string.Empty;
            try
            {
                // An override file in the configuration folder wins. Otherwise the packaged
                // NLog.config is copied out on every launch, which replaces the previous copy.
                configurationFile = PathUtils.Combine(this.ConfigurationPath, RoninGame.NLogOverrideConfigFilename);
                if (!File.Exists(configurationFile))
                {
                    string sourceFile = PathUtils.Combine(Application.streamingAssetsPath, NLogConfigFilename);
                    configurationFile = PathUtils.Combine(this.ConfigurationPath, NLogConfigFilename);

                    this.ExtractNlogConfigFile(sourceFile, configurationFile);
                }

                // Create stubs for files that will be used later
                this.EnsureNlogConfigStub(RoninGame.NLogClientConfigFilename);
                this.EnsureNlogConfigStub(RoninGame.NLogEnvironmentConfigFilename);
                this.EnsureNlogConfigStub(RoninGame.NLogDevEnvironmentConfigFilename);
                this.EnsureNlogConfigStub(RoninGame.NLogProdEnvironmentConfigFilename);

                // Configure NLog using referenced file in StreamerAssets
                if (Application.isEditor)
                {
                    services.AddEditorLogManager();
                }
                else
                {
                    services.AddNLog()
                            .WithXmlConfiguration(configurationFile);
                }
            }
            catch (Exception exception)
            {
                // Any failure while setting up NLog falls back to Unity logging, so Log is still
                // available.
                UnityEngine.Debug.LogErrorFormat("Error initializing NLog from \"{0}\": {1}", configurationFile, exception.Message);
                UnityEngine.Debug.Log("Defaulting to UnityLogManager");
                services.AddUnityLogManager();
            }
        }

        [InitializationMethod(Order = -1)]
        protected void InitializeWebRequestFactory(IWebRequestFactory webRequestFactory)
        {
        }

        [InitializationMethod]
        protected IPromise InitializeClientBootstrapper(ClientBootstrapper clientBootstrapper)
        {
            clientBootstrapper.EnvironmentInitialized += this.ClientBootstrapper_EnvironmentInitialized;

            // VersionNotEnabledException is swallowed so initialization can reach
            // CheckAndWaitForUpdate, which shows the update dialog. Any other failure is rethrown
            // and ends in OnInitializationError.
            return Deferred.StartWaitFor(() => clientBootstrapper.InitializeDeferred().Catch((Exception exc) =>
            {
                if (exc is VersionNotEnabledException)
                {
                    return;
                }

                throw exc;
            })).ThenResumeOn(this.UnityTaskScheduler)

            // Final version check, displays a model and waits if the version is bad
            .ThenWaitFor(() => CheckAndWaitForUpdate())

            // Load static data, may take a while on first load
            .ThenWaitFor(() => Profiler.Capture(RoninGame.GameLoadLoadStaticDataProfileId, () => StaticDataLoader.LoadAllStaticDataDeferred(false)))
            .ThenResumeOn(this.UnityTaskScheduler)

            // Initialize Localization and player model, because they may be required before anything else.
            .Then(() =>
            {
                // The promise is stored here and awaited first in OnInitialized, so localized text
                // is ready before any bundle or scene loads.
                this.localizationInitializationPromise = LocalizationService.Current.InitializeDeferred();

                this.GetRequiredService<PlayerModel>().Init();
            });
        }

        private IPromise CheckAndWaitForUpdate()
        {
            switch (GetRequiredService<RemoteInterfaceService>().ClientCompat)
            {
                case RemoteInterfaceService.ClientCompatibility.DisabledVersion:
                    // This deferred is never resolved, so a disabled version stops the load for
                    // good. The player can only go to the store or quit.
                    Deferred preGameDialogDeferred = new Deferred();

                    GameObject preGameDialogBoxDisabled = GameObject.FindGameObjectWithTag(DIALOG_BOX_TAG);
                    preGameDialogBoxDisabled.transform.GetChild(0).gameObject.SetActive(true);

                    PreGameDialogBoxModel preGameDialogModelDisabled = new PreGameDialogBoxModel(
                        LocalizationService.Current.Get(UPDATE_REQUIRED_TITLE, true),
                        LocalizationService.Current.Get(DISABLED_VERSION, true),
                        LocalizationService.Current.Get(UPDATE, true),
                        () => OnUpdateViaAppStore(),
                        LocalizationService.Current.Get(QUIT, true),
                        () => Application.Quit());

                    preGameDialogBoxDisabled.GetComponent<Bindings>().DataContext = preGameDialogModelDisabled;
                    return preGameDialogDeferred.Promise;

                case RemoteInterfaceService.ClientCompatibility.OutOfDateVersion:
                    Deferred preGameDialogDeferredOOD = new Deferred();

                    GameObject preGameDialogBoxOOD = GameObject.FindGameObjectWithTag(DIALOG_BOX_TAG);
                    preGameDialogBoxOOD.transform.GetChild(0).gameObject.SetActive(true);

                    PreGameDialogBoxModel preGameDialogModelOOD = new PreGameDialogBoxModel(
                        LocalizationService.Current.Get(UPDATE_AVAILABLE_TITLE, true),
                        LocalizationService.Current.Get(CLIENT_OUT_DATED, true),
                        LocalizationService.Current.Get(UPDATE, true),
                        () => OnUpdateViaAppStore(),
                        LocalizationService.Current.Get(CLIENT_CONTINUE_WITHOUT_UPDATE, true),
                        () => preGameDialogDeferredOOD.Succeed());

                    preGameDialogBoxOOD.GetComponent<Bindings>().DataContext = preGameDialogModelOOD;
                    return preGameDialogDeferredOOD.Promise;
            }

            // Any other compatibility state continues loading at once.
            return Promise.Success;
        }

        private void ClientBootstrapper_EnvironmentInitialized(object sender, EnvironmentInitializedEventArgs eventArgs)
        {
            // The static data version comes from the session token. The environment waits on this
            // promise through eventArgs.Promises.
            eventArgs.Promises.Add(this.SetStaticDataVersion(eventArgs));

#if ENABLED_FACEBOOK_SDK
            this.UnityTaskScheduler.QueueTask(FacebookInit.Initialize);
#endif
            this.UnityTaskScheduler.QueueTask(GooglePlayInit.Initialize);
        }

        private IPromise SetStaticDataVersion(EnvironmentInitializedEventArgs eventArgs)
        {
            IDisposable setStaticDataVersionProfileCapture = this.Profiler.Capture(RoninGame.GameLoadSetStaticDataVersionProfileId);
            return this.AccountService.GetSessionTokenDeferred()
                .Then((sessionToken) =>
                {
                    eventArgs.StaticDataVersion = sessionToken.StaticDataVersion;
                    byte[] playerGuidBytes = sessionToken.PlayerId.ToByteArray();
                    // The last byte of the player GUID, divided by 255, gives a stable roll in
                    // 0..1 for each player. For example, byte 51 gives 0.2. UploadPreviousLogs
                    // compares this roll with the configured chance, so the same player always
                    // gets the same result for a given chance.
                    this.sendProfileAnalyticsDiceRoll = playerGuidBytes.Last() / 255f; // normalize from byte to float
                })
                .Always((exc) =>
                {
                    if (exc != null)
                    {
                        Log.Error("Failed to GetSessionTokenDeferred from accountService: {0}", exc);

                        // Queue this task since it's going to reference unity only things and be called from a non unity thread
                        this.UnityTaskScheduler.QueueTask(() =>
                        {
                            try
                            {
                                AnalyticEventUtils.PlayerAuthenticationFailed();
                            }
                            catch (Exception e)
                            {
                                Log.Error(e.Message);
                            }
                        });
                    }

                    setStaticDataVersionProfileCapture.Dispose();
                });
        }

        /// <summary>
        /// Order -1000 runs before all other initialization methods, so Log and PerformanceLog
        /// exist before anything else logs.
        /// </summary>
        [InitializationMethod(Order = -1000)]
        protected void InitializeLogging(ILogManager logManager)
        {
            // Log time it took before Initialize() was called
            this.Log = logManager.GetLogger<RoninGame>();
            this.PerformanceLog = logManager.GetLogger("Performance");
            LocalizationService.Current.ReinitializeLogging(logManager);
            TimeSpan introTime = new TimeSpan(Environment.TickCount);
            this.Log.Info("Intro Time: {0}", introTime);
        }

        /// <summary>
        /// Order -999 runs right after logging, which fills the cached service properties before
        /// order-0 methods and the load steps use them.
        /// </summary>
        [InitializationMethod(Order = -999)]
        protected void InitializeServiceReferences(
            LoadingProgressService loadingProgressService,
            IAccountService accountService,
            DateTimeService dateTimeService,
            IAssetBundleManager assetBundleManager,
            NetworkAvailabilityMonitor networkMonitor,
            GameStaticDataProvider gameStaticDataProvider,
            IProfiler profiler = null)
        {
            this.LoadingProgressService = loadingProgressService;
            this.AccountService = accountService;
            this.Profiler = profiler;
            this.AssetBundleManager = assetBundleManager;
            this.NetworkMonitor = networkMonitor;

            // Tick counts come from the Android environment instead of the default source.
            dateTimeService.TickCountGetter = () => AndroidEnvironment.TickCount;

            GameStaticDataProvider.Locator = () =>
            {
                return gameStaticDataProvider;
            };

            this.launchToCurtainRiseProfileCapture = this.Profiler.Capture(LaunchToCurtainRiseProfileId);
        }

        [InitializationMethod]
        protected void InitializeBindingSystem(ILogManager logManager, IProfiler profiler = null)
        {
            // Create accessor provider
            CachingAccessorProvider accessorProvider = new CachingAccessorProvider(
                new AccessorProviderList
                {
                        new FontAccessorProvider(ReflectionAccessorProvider.Instance),
                        new UnityUIAccessorProvider(ReflectionAccessorProvider.Instance),
                        JsonAccessorProvider.Instance,
                        new ReflectionDictionaryAccessorProvider(),
                        ReflectionAccessorProvider.Instance
                });

            LoggingBindingDebugger bindingDebugger = new LoggingBindingDebugger(logManager.GetLogger("Turbine.Bindings.Runtime"));
            bindingDebugger.ForcedOnFlags = BindingDebugFlags.TraceValueExceptions | BindingDebugFlags.TraceSetValueExceptions | BindingDebugFlags.TraceSetTargetExceptions;
            BindingSystem bindingSystem = new BindingSystem(accessorProvider,
                BindingPathParser.Default,
                LocalizedBindingsStringFormatter.Instance,
                bindingDebugger,
                () => LocalizationService.Current.CurrentCultureInfo,
                profiler);
            BindingSystem.Locator = () =>
            {
                return bindingSystem;
            };

            // The current target provider is captured before the locator is replaced. The new
            // system then tries style classes first and falls back to the previous provider.
            IComponentBindingTargetProvider componentBindingTargetProvider = UnityBindingSystem.Current.ComponentBindingTargetProvivder;
            UnityBindingSystem.Locator = () =>
            {
                ComponentBindingTargetProviderList targetProviders = new ComponentBindingTargetProviderList();
                targetProviders.Add(new Turbine.Unity.Styling.BindingSupport.StyleClassComponentBindingTargetProvider());
                targetProviders.Add(componentBindingTargetProvider);
                // The locator builds a new UnityBindingSystem on every call.
                return new UnityBindingSystem(targetProviders, null);
            };
        }

        [InitializationMethod]
        protected void InitializeStyleSystem(IProfiler profiler = null)
        {
            // Style change notifications are on only in the editor.
            StyleSystemOptions systemOptions = Application.isEditor ? StyleSystemOptions.Default : StyleSystemOptions.NotificationsOff;

            CachingAccessorProvider accessorProvider = new CachingAccessorProvider(StyleSystem.CreateUnityStylingAccessorProvider(ReflectionAccessorProvider.Instance));

            CoroutineStyleUpdater styleUpdater = new CoroutineStyleUpdater();
            // Style updates stop after 5 ms each frame and resume on a later frame.
            styleUpdater.MaxProcessingTime = TimeSpan.FromMilliseconds(5);

            StyleSystem styleSystem = new StyleSystem(
                    systemOptions,
                    accessorProvider,
                    styleUpdater,
                    StyleSheetManager.Default,
                    UnityComponentStyleElementTypeResolver.Default,
                    StyleSheetParser.Default,
                    StyleDefinitionParser.Default,
                    new LocalizedStyleSheetAssetReferenceResolver(),
                    profiler
                );
            StyleSystem.Locator = () =>
            {
                return styleSystem;
            };
        }

        [InitializationMethod]
        protected void InitializeInventoryCache(InventoryCache cache, ResyncService resyncService)
        {
            cache.UnityTaskScheduler = this.UnityTaskScheduler;
            // The cache is updated on every Unity scheduler tick from this point on.
            this.UnityTaskScheduler.Update += cache.Update;
        }

        [InitializationMethod]
        protected void InitializeResync(ResyncService resyncService)
        {
            resyncService.Add(new InventoryCacheResyncer());
            resyncService.Add(new FeedServiceResyncer());
            resyncService.Add(new DateTimeResyncer());
        }

        protected override void OnInitializationError(InitializationErrorEventArgs e)
        {
            base.OnInitializationError(e);

            this.Disconnect("Initialization Failed", true, e.Exception);
        }

        protected override void OnInitialized()
        {
            Log.Info("Unity Thread is #{0}", MonoBehaviourHost.UnityThreadId);
            // The Unity host processes queued work for up to 200 ms at a time during loading.
            MonoBehaviourHost.Instance.TimeSliceMilliseconds = 200;

            IDisposable loadGameCapture = Profiler.Capture(RoninGame.GameLoadProfileId);

            using (Profiler.Capture(RoninGame.GameLoadInitializationProfileId))
            {
                // Called after binding system is initialized
                base.OnInitialized();

                if (!Application.isEditor)
                {
                    Application.targetFrameRate = 60;
                }

                try
                {
                    AnalyticEventUtils.AppLaunch();
                    AnalyticEventUtils.PlayerAuthenticated();
                    // The key marks a newly created account. Deleting it makes the event fire
                    // once.
                    if (PlayerPrefs.HasKey("previous_user_id"))
                    {
                        AnalyticEventUtils.CreatedNewAccount();
                        PlayerPrefs.DeleteKey("previous_user_id");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }

                AnalyticStats analyticStats = this.GetService<AnalyticStats>();
                analyticStats.Init();

                FeedService feedService = this.GetRequiredService<FeedService>();
                // Feed failures become analytics events for the rest of the session.
                feedService.FeedFailed += this.FeedService_FeedFailed;

                ClientBootstrapper clientBootstrapper = this.GetRequiredService<ClientBootstrapper>();
                RipcordModel.Current.SetBootstrapperSettings(clientBootstrapper.Environment.Id, clientBootstrapper.Options.Version);

            }

            // Load game, or disconnect
            this.Profiler.Capture(RoninGame.GameLoadLocalizationProfileId, this.localizationInitializationPromise)

                // Load initialization bundles
                .ThenWaitFor(() => this.Profiler.Capture(RoninGame.GameLoadLoadInitializationBundlesProfileId, () => LoadAssetBundleGroupDeferred(LoadingState.NONE, "OnInitialized", "Initialization")))

                .ThenWaitFor(() => this.LoadGame())

                // Load the rest of the static data in the background
                .Then(() =>
                {
                    Log.Info("Starting background load of remaining static data.");
                    GameStaticDataProvider gameStaticDataProvider = this.GetRequiredService<GameStaticDataProvider>();
                    // Each remaining static data load is delayed by half a second, which spreads
                    // them out after the game is playable.
                    this.Profiler.Capture(RoninGame.BackgroundLoadRemainingStaticDataProfileId, () => gameStaticDataProvider.BeginBackgroundLoading(-1, load => () => load().Delay(0.5f)));
                })
                .Catch(exc =>
                {
                    Log.Error("Error while initializing services: \n{0}", exc);
                    // The error is rethrown so that Always still sees the failure.
                    throw exc;
                })
                .Always(exc =>
                {
                    // Always runs on success and failure, so the load capture is always closed and
                    // profiling is queued either way.
                    loadGameCapture.SafeDispose();
                    try
                    {
                        ChangeTaskBarColor.Set(new Color32(68, 30, 30, 255), LocalizationService.Current.Get("GOT_CONQUEST", true));
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error setting taskbar color {0}", e);
                    }

                    try
                    {
                        ThreadPoolTaskScheduler.Instance.QueueTask(this.RecordProfilerInformation);
                    }
                    catch(Exception e)
                    {
                        Log.Error("Error recording profiling information: {0}", e);
                    }
                });
        }

        private float GetRecordProfileInformationChance()
        {
            ClientBootstrapper clientBootstrapper = this.GetRequiredService<ClientBootstrapper>();
            string profileAnalyticsProbabilities = clientBootstrapper.Environment.Properties.TryGetValueOrDefault("profiler-analytics-chance-iun", "0");

            // The property is a comma list with one, two or three probabilities. One entry applies
            // to every launch. With two entries, the first covers patched and fresh installs and
            // the second covers all other launches. With three, they are patched, fresh install,
            // then other. For example, "0.1,0.5" gives 0.1 after a patch and 0.5 on a normal
            // launch.
            string[] probabilityList = profileAnalyticsProbabilities.Split(',');

            int index = 0;
            switch (probabilityList.Length)
            {
                case 0:
                    return 0;
                case 1:
                    index = 0;
                    break;
                case 2:
                    index = (clientBootstrapper.LaunchType == Turbine.Client.LaunchType.Update || clientBootstrapper.LaunchType == Turbine.Client.LaunchType.Install) ? 0 : 1;
                    break;
                default:
                    index = (clientBootstrapper.LaunchType == Turbine.Client.LaunchType.Update) ? 0 : (clientBootstrapper.LaunchType == Turbine.Client.LaunchType.Install) ? 1 : 2;
                    break;
            }

            float chance = 0;
            // If the entry does not parse, chance stays 0. The clamp then keeps any parsed value
            // inside 0..1, so "2" becomes 1.
            Single.TryParse(probabilityList[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out chance);

            return Mathf.Clamp(chance, 0, 1);
        }

        private void LogServiceDependencies(IDictionary<Type, HashSet<Type>> info, IEnumerable<Type> types, int level, HashSet<Type> seen)
        {
            foreach (Type type in types.OrderBy(t => t.GetCSharpName().ToLower()))
            {
                HashSet<Type> typeDependencies;
                if (info.TryGetValue(type, out typeDependencies) == false)
                {
                    continue;
                }

                if (level > 0 && (typeDependencies == null || typeDependencies.Count == 0))
                {
                    continue;
                }

                if (level >= 2)
                {
                    return;
                }

                if (seen.Contains(type))
                {
                    this.PerformanceLog.Info("{0}{1} (Seen)", new string(' ', (level + 1) * 2), type.GetCSharpName());
                    continue;
                }

                this.PerformanceLog.Info("{0}{1}", new string(' ', (level + 1) * 2), type.GetCSharpName());
                try
                {
                    seen.Add(type);
                    this.LogServiceDependencies(info, typeDependencies, level + 1, seen);
                }
                finally
                {
                    seen.Remove(type);
                }
            }
        }

        private void FeedService_FeedFailed(object sender, FeedFailureEventArgs e)
        {
            FeedFailure feedFailure = new FeedFailure();
            feedFailure.error_context = e.Context;
            if (e.Exception != null)
            {
                // An HTTP problem is taken from the exception or from its inner exception. Any
                // other exception reports its message and stack trace instead.
                HttpProblemException httpProblemException = e.Exception as HttpProblemException ?? e.Exception.InnerException as HttpProblemException;
                if (httpProblemException == null || httpProblemException.HttpProblem == null)
                {
                    feedFailure.error_summary = e.Exception.Message;
                    feedFailure.error_details = e.Exception.StackTrace;
                }
                else
                {
                    feedFailure.error_summary = httpProblemException.HttpProblem.Method;
                    feedFailure.error_details = string.Format("{0}\n{1}", httpProblemException.HttpProblem.Title, httpProblemException.HttpProblem.Detail);
                    feedFailure.error_code = httpProblemException.HttpProblem.ErrorCode;
                    feedFailure.status_code = (int)httpProblemException.HttpProblem.StatusCode;
                }
            }

            AnalyticEventUtils.FeedFailed(feedFailure);
        }
        private IPromise CapturePromise(string name, string category, Func<IPromise> promiseFactory)
        {
            // Callers pass the category first and the request name second, so the format yields a
            // region such as "GameLoad.Lazy.GetPlayerHome" for ("Lazy", "GetPlayerHome").
            ProfileRegionId profileId = ProfileRegionId.Create<RoninGame>(string.Format("GameLoad.{1}.{0}", category, name));
            return this.Profiler.Capture(profileId, promiseFactory);
        }

        private IPromise LoadAssetBundleGroupDeferred(LoadingState state, string bundleGroup, string progressIdentifier = null)
        {
            // LoadingState.NONE leaves CurrentLoadState as it is, which is used for the
            // initialization bundles.
            if (state != LoadingState.NONE)
            {
                this.CurrentLoadState = state;
            }

            IAssetBundleManager assetBundleManager = this.GetRequiredService<IAssetBundleManager>();

            // Without a progress identifier, the bundle load does not report to the loading bar.
            if (string.IsNullOrEmpty(progressIdentifier))
            {
                return assetBundleManager.LoadAssetBundleGroupDeferred(bundleGroup).ToTypeless();
            }

            return assetBundleManager.LoadAssetBundleGroupDeferred(bundleGroup).RegisterProgress(progressIdentifier).ToTypeless();
        }

        private void PreLoadGame()
        {
            // Network monitoring, pause hooks and the timeout start here, once per game load.
            this.UnityTaskScheduler.StartCoroutine(this.NetworkMonitor.MonitorNetwork);

            this.UnityTaskScheduler.Paused += this.OnPaused;
            this.UnityTaskScheduler.Unpaused += this.OnUnpaused;

            this.UnityTaskScheduler.StartCoroutine(this.LoadGameTimeout());

            ActivityUtils.TextureWebCache = new WebCache(new WebCacheOptions()
            {
                CacheDirectory = PathUtils.Combine(this.UnityEnvironment.PersistentDataPath, "Temp", "ImageCache"),
				CacheNameGenerator = (uri) => Path.GetFileName(uri.LocalPath),
				LoadDirectlyFromCache = (uri) => true,
            });

            ActivityUtils.Reset();
        }

        private IPromise AutoInitializeServicesDeferred()
        {
            IEnumerable<InitializeServiceType> services = this.GetServices<InitializeServiceType>();
            // Services initialize in parallel. Each one catches its own exception and reports
            // success, so one broken service never fails the city load.
            return Deferred.Parallel(services.Select<InitializeServiceType, Func<IPromise>>(serviceType => () =>
            {
                try
                {
                    string serviceName = serviceType.ServiceType.Name;

                    ProfileRegionId profileId = ProfileRegionId.Create<RoninGame>(string.Format("{0}.{1}", RoninGame.GameLoadCityInitializeServicesProfileId.Name, serviceName));
                    using (Profiler.Capture(profileId))
                    {
                        Log.Info("Initializing service: {0}", serviceName);

                        IInitializeService initializeService = (IInitializeService)this.ServiceProvider.GetService(serviceType.ServiceType);
                        initializeService.Initialize();

                        Log.Info("Initialized service: {0}", serviceName);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("Error while initializing service: \n{0}\n Continuing to initialize other services", exc);
                }

                return Promise.Success;
            }),
            -1);
        }

        private void ClaimReferralFriendCode()
        {
            // Only the concrete account service carries a friend code, and nothing happens for an
            // empty code.
            Turbine.Mgp.Accounts.AccountService accountService = this.AccountService as Turbine.Mgp.Accounts.AccountService;
            if (accountService != null && !string.IsNullOrEmpty(accountService.Options.FriendCode))
            {
                ReferralModel.OnSuccessfullyClaimedCode(accountService.Options.FriendCode);
            }
        }

        private IPromise InitializeServicesDeferred()
        {
            return this.Profiler.Capture(RoninGame.GameLoadCityInitializeServicesProfileId, this.AutoInitializeServicesDeferred);
        }

        private void PreloadPanels()
        {
            this.Profiler.Capture(RoninGame.GameLoadCityPreloadPanelsProfileId, PanelViewService.Current.PreloadPanelAssetsDeferred);
        }

        protected virtual IPromise LoadGame()
        {
            using (this.Profiler.Capture(RoninGame.GameLoadPreloadProfileId))
            {
                this.PreLoadGame();
            }

            CurrentLoadState = LoadingState.STARTGAMELOAD;

            // Order matters: the loading scene comes first, then the intro finishes, then ripcord
            // overrides are applied on the Unity thread before the FTUE or city mode is chosen.
            return this.Profiler.Capture(RoninGame.GameLoadLoadingProfileId, () => LoadGameModeDeferred(eGameMode.Loading))
                .ThenWaitFor(() => this.Profiler.Capture(RoninGame.GameLoadIntroProfileId, IntroController.IntroCompletionPromise))

                // Get ripcord overrides once unity is at a sufficient state that we can initialize the world
                .ThenWaitFor(() => this.Profiler.Capture(RoninGame.GameLoadRipcordOverrideID, this.GetRequiredService<RipcordService>()
                    .GetRipcordOverridesDeferred()))
                .Then(overrides =>
                {
                    this.GetRequiredService<RipcordModel>().UpdateRipcordOverrides(overrides);
                })
                .ThenResumeOn(this.UnityTaskScheduler)

                // Load FTUE or load city
                .ThenWaitFor(() => global::FTUEModel.Current.IsFTUEComplete ? this.LoadCityDeferred() : this.LoadFTUEDeferred())

                // Log analytics
                .Then(() =>
                {
                    this.SendEnterGameAnalytic();
                    // Background bundle downloads start only after the game mode has loaded.
                    MonoBehaviourHost.Instance.StartCoroutine(this.StartBackgroundDownloadCoroutine());
                })

                // Finally, log results
                .Always((exc) =>
                {
                    // gameLoadSuccess is read by the timeout coroutine and by RaiseCurtain. It
                    // must be set before OnGameLoadComplete runs.
                    this.gameLoadSuccess = (exc == null);

                    if (!this.gameLoadSuccess)
                    {
                        // A failed load disconnects and skips the curtain and the load-time log.
                        this.Disconnect("Game Load Failed", true, exc);
                        return;
                    }

                    using (this.Profiler.Capture(RoninGame.GameLoadOnGameLoadCompleteProfileId))
                    {
                        this.OnGameLoadComplete();
                    }

                    // Log the game load time
                    this.Log.Info("Total Load Time: {0}", DateTime.Now - this.sessionStartTime);
                });
        }

        private IPromise CityWarmupDeferred()
        {
            // Warmup failures are only logged, so they never block the city.
            return Deferred.WhenAll(InterstitialModel.Current.WarmupDeferred()).Catch((exc) =>
            {
                this.Log.Error("City warmup failed with exception {0}", exc);
            });
        }

        private IEnumerable LoadGameTimeout()
        {
            // LoadingTimeout is in seconds: 180 seconds is three minutes from PreLoadGame. After
            // that the game disconnects unless gameLoadSuccess was set.
            yield return new WaitForSeconds(LoadingTimeout);

            if (!this.gameLoadSuccess)
            {
                StringBuilder reason = new StringBuilder();
                reason.AppendLine("The following load steps timed out: ");
                // Only steps registered in executedRequirements can appear here. A timeout that
                // happens before the city requirements start produces just the header line.
                foreach (KeyValuePair<string, IPromise> kvp in this.executedRequirements)
                {
                    if (kvp.Value.IsPending)
                    {
                        reason.AppendLine(kvp.Key);
                    }
                }

                this.Disconnect(reason.ToString(), true, null);
            }
        }

        private IPromise LoadFTUEDeferred()
        {
            IDisposable loadFtureCapture = Profiler.Capture(RoninGame.GameLoadFtueProfileId);

            // The FTUE completion handler loads the city later. The handler is subscribed before
            // UpdateFTUEStatus in case the status update raises the event.
            global::FTUEModel.Current.FTUECompleted += FTUEModel_FTUECompleted;
            global::FTUEModel.Current.UpdateFTUEStatus();

            return this.Profiler.Capture(RoninGame.GameLoadFtueBundlesProfileId, () => this.LoadAssetBundleGroupDeferred(LoadingState.FTUE, "FTUE", "FTUE"))
                .ThenWaitFor(() => this.Profiler.Capture(RoninGame.GameLoadFtueLoadProfileId, () => this.LoadGameModeDeferred(eGameMode.FTUE, true)))
                .ThenWaitFor(() => this.Profiler.Capture(RoninGame.GameLoadFtueStartedProfileId, () => global::FTUEModel.Current.FTUEStartedPromise))
                .Then(() => { MonoBehaviourHost.Instance.StartCoroutine(LoadCityAssetBundlesDelayedCoroutine()); })
                .Always((Exception exc) =>
                {
                    // Pre-game scenes are unloaded even when the FTUE load fails.
                    this.UnloadPreGameScenesDeferred();
                    loadFtureCapture.SafeDispose();
                });
        }

        private void FTUEModel_FTUECompleted(object sender, EventArgs args)
        {
            try {
                // The FTUE scene is unloaded only after the city has loaded. A failure at either
                // stage disconnects.
                this.LoadCityDeferred()
                    .Then(() => 
                        {
                            // This is okay because this method is already called after the FTUE model has been unloaded
                            GameModeManager.Current.UnloadSceneDeferred("FTUE");
                        }).Catch((ex) =>
                        {
                            this.Disconnect("Game Load Failed", true, ex);
                        });
            } catch (Exception e) {
                this.Disconnect("Game Load Failed", true, e);
            }
        }

        private IPromise LoadCityAssetBundleGroupDeferred()
        {
            // The promise is cached, so the delayed FTUE coroutine and any later caller share a
            // single load of the city bundle group instead of starting it twice.
            if (cityBundlePromise != null)
            {
                return cityBundlePromise;
            }

            cityBundlePromise = LoadAssetBundleGroupDeferred(LoadingState.CITYBUNDLES, GetCityAssetBundleGroupTag(), "City");
            return cityBundlePromise;
        }

        private string GetCityAssetBundleGroupTag()
        {
            string result = "RequiredForCity";

            // Special case just for the initial startup since certain bundle groups are therwise distributed between the initial startup. 
            // This could be better, and changed so the required bundle groups for city are not associated with the ftue group at all, only
            // the required bundles downloaded for the first-time user that directly after finishing the ftue group (to speed it up)
            if (!global::FTUEModel.Current.IsFTUEComplete || BuildingModel.Current.CurrentCastleLevel <= 1)
            {
                result = "FTURequiredForCity";
            }

            return result;
        }

        private IPromise LoadCityDeferred()
        {
            return this.Profiler.Capture(RoninGame.GameLoadCityProfileId, this.Profiler.Capture(RoninGame.GameLoadCityPreloadProfileId, this.PreloadCityDeferred)
                .ThenWaitFor(() =>
                {
                    // The city state is set only after the preload has finished.
                    this.CurrentLoadState = LoadingState.CITY;

                    // The scene, server data, panel instances and warmup run together, and the
                    // city is ready when all four have finished.
                    return this.Profiler.Capture(RoninGame.GameLoadCityLoadProfileId, () => Deferred.WhenAll(
                        // this is promise one level above the loading page since it is loaded via additive scene loading
                        this.Profiler.Capture(RoninGame.GameLoadCityLoadSceneProfileId, () => this.LoadGameModeDeferred(eGameMode.City)),
                        
                        // This gets all data we need from the server in parallel
                        this.Profiler.Capture(RoninGame.GameLoadCityLoadServerRequirementsProfileId, () => this.LoadCityServerRequirementsDeferred()),

                        // Preload panel instances, but dont warmup
                        this.Profiler.Capture(RoninGame.GameLoadCityPreloadPanelInstancesProfileId, () => PanelViewService.Current.PreloadPanelInstancesDeferred()),

                        // Initialize stuff like static sprites while the rest of the game is downloading
                        this.Profiler.Capture(RoninGame.GameLoadCityCityWarmupDeferredProfileId, () => this.CityWarmupDeferred())
                        ));
                })
            .Always((exc) =>
            {
                if (exc == null)
                {
                    // Unload the pre-game scenes and load the remaining game modes
                    this.Profiler.Capture(RoninGame.GameLoadLoadRemainingGameModesProfileId, () => this.UnloadPreGameScenesDeferred()
                        .ThenWaitFor(this.LoadRemainingGameModesDeferred));

                    // Unload the startup asset bundle
                    string bundleName = "GeneratedSprite_StartupElements";
                    // Startup sprites are released once the city is shown, because they are used
                    // only on pre-game screens.
                    this.AssetBundleManager.UnloadAssetBundleDeferred(bundleName, true);

                    // Load all of the lazy requirements so anything not required for the game to boot is loaded
                    this.LoadLazyRequests();

                    using (this.Profiler.Capture(RoninGame.GameLoadGCProfileId))
                    {
                        // A forced collection runs here, when the load has ended and a pause is
                        // less noticeable.
                        GC.Collect();
                    }
                }
                else
                {
                    // A failed friend code claim is logged as a warning in addition to the error.
                    if (ReferralModel.HandlFailure(exc))
                    {
                        this.TryLog(LogLevel.Warning, "Failed Friend code with error: ", exc);
                    }

                    this.TryLog(LogLevel.Error, "Failed LoadCityDeferred with exception\n{0}", exc);
                }
            }));
        }

        private IPromise LoadCityServerRequirementsDeferred()
        {
            this.CurrentLoadState = LoadingState.CITYPROMISE;

            // Dictionary.Add throws on a duplicate key, so this method may run at most once for
            // each game instance. The same entries are read by LoadGameTimeout to name the steps
            // still pending.
            this.executedRequirements.Add("PlayerInfo", this.Profiler.Capture(RoninGame.GameLoadCityLoadServerRequirementsPlayerInfoProfileId, PlayerModel.Current.InitializeMyPlayerInfoDeferred));
            this.executedRequirements.Add("PropertyModel", this.Profiler.Capture(RoninGame.GameLoadCityLoadServerRequirementsPropertiesProfileId, PropertyModel.Current.RefreshPropertiesDeferred));
            this.executedRequirements.Add("Quest", this.Profiler.Capture(RoninGame.GameLoadCityLoadServerRequirementsQuestsProfileId, QuestModel.Current.GetQuestsDeferred));

            return Deferred.WhenAll(this.executedRequirements.Values)
            .Then(() =>
            {
                Log.Info("LOAD: City requirements loaded.");
            })
            .Catch((exception) =>
            {
                // Any failed requirement disconnects with a shared message.
                this.Disconnect("Error retrieving city requirement data.", true, exception);
                throw exception;
            });
        }

        private void SendEnterGameAnalytic()
        {
            try
            {
                AnalyticEventUtils.EnterGame();
            }
            catch (Exception e)
            {
                this.Log.Warn("{0}", e);
            }
        }

        private IEnumerator LoadCityAssetBundlesDelayedCoroutine()
        {
            // The coroutine waits half a second plus one frame, so bundle work begins after the
            // FTUE has started rendering.
            yield return postFTUEStartDelay;
            yield return null;

            this.LoadCityAssetBundleGroupDeferred();
        }

        private IEnumerator StartBackgroundDownloadCoroutine()
        {
            yield return postFTUEStartDelay;
            yield return null;

            IResourceResidencyManager resourceResidencyManager = this.GetRequiredService<IResourceResidencyManager>();
            ResourceId staticDataId = (ResourceId)"StaticData";

            CurrentLoadState = LoadingState.MAKEBUNDLESRESIDENT;

            // Only asset bundles are made resident. Bundles in the StaticData group get priority
            // 100 and all others get 0.
            resourceResidencyManager.MakeResourcesResidentDeferred(new MakeResourcesResidentBackgroundRequest()
            {
                ResourceFilter = metadata => metadata is IAssetBundleMetadata,
                ResourcePriorityGetter = (metadata) =>
                {
                    AssetBundleResourceDatabaseEntry assetMetadata = metadata as AssetBundleResourceDatabaseEntry;
                    if ((assetMetadata.Groups != null) && assetMetadata.Groups.Contains(staticDataId))
                    {
                        return 100;
                    }

                    return 0;
                }
            });
        }

        private IPromise UnloadPreGameScenesDeferred()
        {
            // Bootstrap unloads before Loading. The audio listener is added only after both are
            // gone.
            return this.Profiler.Capture(RoninGame.GameLoadUnloadPreGameScenesProfileId, () =>
                GameModeManager.Current.UnloadSceneDeferred("Bootstrap")
                               .ThenWaitFor(() => GameModeManager.Current.UnloadSceneDeferred("Loading"))
                               .Then(() => { MonoBehaviourHost.Instance.gameObject.AddComponent<AudioListener>(); }));
        }

        private IPromise LoadRemainingGameModesDeferred()
        {
            // Combat and kingdom bundles load in parallel. The scenes then load one after the
            // other with 2-second gaps, without being activated.
            return Deferred.Parallel(new Func<IPromise>[]
            {
               () => this.LoadAssetBundleGroupDeferred(LoadingState.COMBATMAPBUNDLES, "RequiredForCombatMap", "CombatMap"),
               () => this.LoadAssetBundleGroupDeferred(LoadingState.KINGDOMMAPBUNDLES, "RequiredForKingdomMap", "KingdomMap"),
            }, -1)
            .Delay(2f)
            .ThenWaitFor(() => this.LoadGameModeDeferred(eGameMode.CombatMap, false))
            .Delay(2f)
            .ThenWaitFor(() => this.LoadGameModeDeferred(eGameMode.Kingdom, false))
            .Always((exc) =>
            {
                if (exc == null)
                {
                    this.Log.Info("Finsihed loading remaining scenes.");
                }
                else
                {
                    this.Log.Error("Failed to load remaining game modes. {0}", exc);
                }
            })
            .Then(() =>
            {
                // Uploads the previous logs AFTER the main gameplay is loaded
                this.UploadPreviousLogs();
            });
        }

        private IPromise LoadGameModeDeferred(eGameMode mode, bool shouldActivate = true)
        {
            return Deferred.StartWaitFor(this.UnityTaskScheduler, () =>
            {
                return shouldActivate ? GameModeManager.Current.TransitionToGameModeDeferred(mode) : GameModeManager.Current.LoadGameModeScenesDeferred(mode);
            }).Catch(exc =>
            {
                this.Log.Error("Failed to load game mode: {0}", mode);
                throw exc;
            });
        }

        private void OnGameLoadComplete()
        {
            // RaiseCurtain must run before the launch capture closes, so the launch-to-curtain
            // time includes the curtain itself.
            this.RaiseCurtain();

            if (this.launchToCurtainRiseProfileCapture != null)
            {
                this.launchToCurtainRiseProfileCapture.Dispose();
                this.launchToCurtainRiseProfileCapture = null;
            }

            // The back button handler is added only once the game is visible.
            MonoBehaviourHost.Instance.gameObject.AddComponent<BackButtonHandler>();

            this.PerformanceLog.Info("Raise Curtain Performance Info ({0}):", DateTime.Now - this.sessionStartTime);
            this.PerformanceLog.Info(string.Empty);
        }

        private void UploadPreviousLogs()
        {
            float probability = this.GetRecordProfileInformationChance();
            // Logs are uploaded only when the chance is positive and the roll is not above it.
            // With a chance of 0.2, a roll of 0.15 uploads and a roll of 0.3 skips. The default
            // chance of "0" never uploads.
            if (probability <= 0 || sendProfileAnalyticsDiceRoll > probability) { return; }

            ClientBootstrapper clientBootstrapper = this.GetRequiredService<ClientBootstrapper>();
            // Uploads need a "logs" entry in the environment properties.
            if (!clientBootstrapper.Environment.Properties.Keys.Contains("logs"))
            {
                return;
            }

            ILogsService fileService = this.GetService<ILogsService>();
            if (fileService == null)
            {
                Log.Error("No file service available.");
                return;
            }

            IUnityEnvironment environment = this.GetService<IUnityEnvironment>();
            if (environment == null)
            {
                Log.Error("No unity environment service available.");
                return;
            }

            string persistentDataPath = environment.PersistentDataPath;
            string archivePath = PathUtils.Combine(persistentDataPath, "Logs", "Archive");
            // Files are sorted newest first, so the first file kept for each name is the latest
            // one.
            string[] logsFiles = Directory.GetFiles(archivePath).OrderByDescending(File.GetCreationTime).ToArray();

            // Dictionary to keep track of unique file names, ignoring timestamps
            var fileMap = new Dictionary<string, string>();

            foreach (var filePath in logsFiles)
            {
                // The regex removes the numeric archive suffix. For example,
                // ".../Archive/Client.3.log" groups as "Client", so only one file is uploaded for
                // each log name.
                Match match = RoninGame.logNameRegex.Match(filePath);

                if (!match.Success)
                {
                    continue;
                }

                string fileName = match.Groups[1].Value;

                if (fileMap.ContainsKey(fileName) == false)
                {
                    fileMap.Add(fileName, filePath);
                }
            }

            fileService.UploadLogs(fileMap.Values.ToArray());
        }

        private void RaiseCurtain()
        {
            this.CurrentLoadState = LoadingState.RAISINGCURTAIN;
            if (this.gameLoadSuccess)
            {
                this.GetService<AudioService>().StartOrChangeMusicDeferred().Catch(exc =>
                {
                    this.Log.Error("Failed to start playing music.");
                });

                this.Log.Info("Loading complete! Raising Curtain.");
                // A successful load clears the disconnect streak, which allows ShouldReconnect
                // again.
                RoninGame.repeatedDisconnects = 0;
                GameModeManager.Current.InvokeOnCurtainRaised();

                MonoBehaviourHost.Instance.TimeSliceMilliseconds = 200;
            }
            else
            {
                Log.Info("Loading failed! Destroying Curtain.");
            }
        }

        private void LoadLazyRequests()
        {
            List<Func<IPromise>> lazyRequests = new List<Func<IPromise>>()
            {
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetPlayerHome", () => PlayerModel.Current.PlayerHomePromise),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "SubscribeFeeds", RoninFeedService.Current.SubscribeFeeds),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "RegisterMaintainers", () =>
                    {
                        InventoryMaintainers.ConfigureMaintainers();
                        return Promise.FromSuccess();
                    }
                ),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "DailyLogin", DailyRewardModel.Current.UpdateRewardsDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetMyMarches", () => MyMarchesCache.Current.GetMyMarchesDeferred().ToTypeless()),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetIncomingMarches", IncomingMarchesCache.Current.InitializeDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetHealing", HealingModel.Current.GetHealingInfoDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetStamina", StaminaModel.Current.GetStaminaDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "SubscribeRally", RallyFeedEventSubscribers.Current.SubscribeToFeedDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetMyAllegiance", () => AllegianceModel.Current.GetMyAllegianceDeferred().ToTypeless()),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "GetAllegianceOffers", OfferModel.Current.GetMyOffersDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "ChatModel_Initialize", ChatModel.Current.InitializeDeferred),
                () => this.CapturePromise(RoninGame.loadLazyPromiseCategory, "SocialManager", SocialManagerService.Current.InitializeDeferred),
            };

            MonoBehaviourHost.Instance.StartCoroutine(this.LazyLoad(lazyRequests));
        }

        private IEnumerator LazyLoad(List<Func<IPromise>> lazyRequests)
        {
            Log.Info("LOAD: Starting LoadLazyRequestsDeferred");

            List<IPromise> promises = new List<IPromise>();

            foreach (Func<IPromise> request in lazyRequests)
            {
                try
                {
                    promises.Add(request());
                }
                catch (Exception e)
                {
                    Log.Error("Exception while invoking lazy request \n{0}", e);
                }

                // Stagger lazy requests so the client doesnt get spammed all at once
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 1f));
            }

            // Only requests that did not throw when created are awaited, and a failure here is
            // only logged.
            Deferred.WhenAll(promises).Always(this.UnityTaskScheduler, (ex) =>
            {
                if (ex != null)
                {
                    Log.Error("Error during lazy load {0}", ex);
                }
                else
                {
                    Log.Info("LOAD: lazy deferred requests complete.");
                }
            });
        }

        public void OnPaused(object sender, EventArgs args)
        {
            this.pausedTimestamp = DateTime.Now;

            SwrveUtils.SendUserProperties();
            AnalyticEventUtils.PauseApplication();
            this.Log.Info("Game paused.");
        }

        public void OnUnpaused(object sender, EventArgs args)
        {
            // If no pause was recorded, the elapsed time is measured from DateTime.MinValue.
            TimeSpan elapsed = DateTime.Now - this.pausedTimestamp;

            this.Log.Info("Game unpaused after {0}.", elapsed);
        }

        private string CleanupExceptionString(string input)
        {
            string findString = @"(http\S+)[?&]_=\d+";
            string replaceString = @"$1";

            Regex regex = new Regex(findString);
            return regex.Replace(input, replaceString);
        }

        /// <summary>
        /// Disconnects the game
        /// </summary>
        /// <param name="reason">The reason for the disconnect</param>
        /// <param name="isError">Whether or not this was a result of an error</param>
        /// <param name="exception">The underlying exception (if any) that caused the disconnect</param>
        public void Disconnect(string reason, bool isError = true, Exception exception = null)
        {
            // Fallback in case this didn't parse correctly
            this.DisconnectedReason = fallbackDiscoReason;
            try
            {
                if (exception != null)
                {
                    string exceptionString = exception.ToString();
                    this.TryLog(LogLevel.Error, "Disconnected due to exception: {0}", exceptionString);
                    // The shown reason carries a short ID of the cleaned exception text, not the
                    // full stack trace. The full text goes to the log and to analytics.
                    this.DisconnectedReason = string.Format("{0}\n[{1}]", reason, DataID.GetID(CleanupExceptionString(exceptionString)));
                }
                else
                {
                    this.TryLog(LogLevel.Error, "Disconnected but no exception provided.");
                    this.DisconnectedReason = reason;
                }
            }
            catch
            {
                // disconnect exception is handled already.
            }

            // Call to the overloaded Disconnect to bring the actual string
            if (exception != null)
            {
                this.Disconnect(isError, exception.ToString());
            }
            else
            {
                this.Disconnect(isError);
            }
        }

        /// <summary>
        /// Disconnects the game
        /// </summary>
        /// <param name="isError">Whether or not this was a result of an error</param>
        /// <param name="exception">The underlying exception string that caused the disconnect</param>
        public void Disconnect(bool isError = true, string exception = "")
        {
            // Every disconnect path ends here, so each call counts once toward
            // DisconnectCountTolerance, whether or not it was an error.
            ++RoninGame.repeatedDisconnects;

            try
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    // When the device has no network, a localized notice is placed before the
                    // existing reason.
                    this.DisconnectedReason = string.Format("\n{0}\n\n{1}", LocalizationService.Current.Get("NO_NETWORK_CONNECTION", true), this.DisconnectedReason);
                }

                LogLevel disconnectLevel = isError ? LogLevel.Error : LogLevel.Warning;
                this.TryLog(disconnectLevel, "Client disconnected: {0}", this.DisconnectedReason);
            }
            catch
            {
                // disconnect exception is handled already.
            }

            try
            {
                // Load the disconnected scene
                this.LoadGameModeDeferred(eGameMode.Disconnected);

                AnalyticEventUtils.GameDisconnect(this.DisconnectedReason, exception);
            }
            catch
            {
                // Loading by scene name bypasses GameModeManager, so a disconnect screen still
                // appears if that manager itself failed.
                SceneManager.LoadSceneAsync("Disconnected");
            }
        }

        private void TryLog(LogLevel level, string log, params object[] args)
        {
            // Log is null until InitializeLogging has run, so early disconnects write to the Unity
            // console instead.
            if (this.Log != null)
            {
                this.Log.Log(level, log, args);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat(log, args);
            }
        }

        private void OnUpdateViaAppStore()
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
        }

        protected override void OnDisposed()
        {
            // The static locators are restored so a disposed game leaves no systems bound to its
            // services.
            BindingSystem.Locator = BindingSystem.DefaultLocator;
            StyleSystem.Locator = StyleSystem.DefaultLocator;

            GameStaticDataProvider.Locator = null;

            // Clearing the event drops subscribers, which keeps them from holding on to this game.
            this.PropertyChanged = null;

            base.OnDisposed();
        }
    }
}
