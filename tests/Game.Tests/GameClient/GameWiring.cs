using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameClient;
using GameShared;
using Game.Tests.ServiceClients;
using Newtonsoft.Json;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Tasks;
using Turbine.WebUtils;

namespace Game.Tests.GameClient
{
    /// <summary>
    /// The game's services as RoninGame.ConfigureServices registers them (AddRemoteServices, AddItemTypes and the
    /// models the tests drive), without the Unity scene: a signed-in account stands for the MGP sign-in, every
    /// service locator reservation points at the test's listener on 127.0.0.1 (what RemoteInterfaceService does
    /// once the environment is known), and queued work runs at once. Sets ServiceProvider.Locator, the static data
    /// provider and the Unity stand-in's Resources path; Dispose restores them and stops the listener.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        readonly Func<IServiceProvider> previousLocator = ServiceProvider.Locator;

        public readonly LocalHttpServer Server = new LocalHttpServer();
        public readonly SignedInAccountService Account = new SignedInAccountService();
        public readonly IServiceProvider Services;
        readonly StaticData staticData = new StaticData();

        // The game's own Resources folder (its built-in localization), found as Unity finds it.
        static readonly string GameResources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "..", "..", "src", "Assets", "Resources"));
        static string ThisFile([CallerFilePath] string path = "") => path;

        public GameHarness(Action<IServiceCollection> models = null)
        {
            UnityEngine.UnityPlayerLoop.Options.ResourcesPaths.Add(GameResources);
            var scheduler = new ImmediateUnityTaskScheduler();
            Services = ServiceProvider.Build(services =>
            {
                services.AddNullLogManager();
                services.AddWebRequestFactory();
                services.AddRemoteServices();
                services.AddItemTypes();
                services.AddSingleton<IAccountService>(Account);
                services.AddSingleton<IUnityTaskScheduler>(scheduler);
                services.Configure<RestClientOptions>(options => options.DefaultRetryPolicy = new NoRetryPolicy());
                services.AddSingleton<InventoryCache>();
                services.AddSingleton<RipcordModel>();
                services.AddSingleton<PanelViewService>();
                services.AddAndroidAppInfoProvider();
                models?.Invoke(services);
            });
            var locator = Services.Get<IMgpServiceLocator>();
            foreach (var reservation in ServiceProviderExtensions.GetServices<MgpServiceLocatorReservation>(Services))
            {
                locator[reservation.ServiceName] = Server.BaseUri;
            }
            // RoninGame.InitializeInventoryCache
            Services.Get<InventoryCache>().UnityTaskScheduler = scheduler;
            ServiceProvider.Locator = () => Services;
        }

        /// <summary>
        /// A static data table with one row per name (only its DataID).
        /// </summary>
        public void LoadStaticRows<TTable>(params string[] names) => staticData.LoadRows(typeof(TTable), names);

        /// <summary>
        /// A static data table with one row: its DataID plus the given JSON fields (",\"Field\":value...").
        /// </summary>
        public void LoadStaticRow<TTable>(string name, string fields) => staticData.LoadRows(typeof(TTable), new[] { name }, fields);

        /// <summary>
        /// A static data table with the given rows: each a data name and its fields (an object serialized as the
        /// table's JSON reads it; data ids are written whole).
        /// </summary>
        public void LoadStaticTable<TTable>(params (string Name, object Fields)[] rows) => staticData.LoadTable(typeof(TTable), rows);

        /// <summary>
        /// A static data table written as the client reads it.
        /// </summary>
        public void LoadStaticData<TTable>(string json) => staticData.Load(typeof(TTable), json);

        /// <summary>
        /// Switches the named ripcords on for the "dev" environment the game is told it runs in (the bootstrapper
        /// does this from the build's environment and the ripcord table).
        /// </summary>
        public void EnableRipcords(params string[] names)
        {
            staticData.LoadRipcords(names);
            Services.Get<RipcordModel>().SetBootstrapperSettings("dev", "1.0.123456");
        }

        public T Get<T>() => Services.Get<T>();

        /// <summary>
        /// An inventory answer for the signed-in player holding the items in one bag, in the wire format.
        /// </summary>
        public string InventoryAnswer(string bag, params InventoryItem[] items)
        {
            var response = new InventoryResponse();
            response.Owners[Account.Token.PlayerId] = new Dictionary<string, List<InventoryItem>> { { bag, new List<InventoryItem>(items) } };
            return JsonConvert.SerializeObject(response);
        }

        public void Dispose()
        {
            ServiceProvider.Locator = previousLocator;
            UnityEngine.UnityPlayerLoop.Options.ResourcesPaths.Remove(GameResources);
            staticData.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// The game's static data provider holding tables written to temporary files and loaded the way the game loads
    /// them (GameStaticDataProvider.LoadType); empty game constant and item tables are always there. Restores the provider
    /// locator on Dispose.
    /// </summary>
    sealed class StaticData : IDisposable
    {
        sealed class FileStaticDataProvider : GameStaticDataProvider { }

        readonly Func<GameStaticDataProvider> previousLocator = GameStaticDataProvider.Locator;
        readonly FileStaticDataProvider provider = new FileStaticDataProvider();
        // Reading DataIDs from static data goes through DataIDService.Current.
        readonly DataIDService previousDataIDService = DataIDService.Current;
        readonly DataIDService dataIDService;
        readonly List<string> files = new List<string>();

        public StaticData()
        {
            dataIDService = new DataIDService();
            GameStaticDataProvider.Locator = () => provider;
            Load(typeof(GameConstantTable), "{\"Objects\":{}}");
            Load(typeof(ItemTable), "{\"Objects\":{}}");
        }

        public void LoadRipcords(string[] names)
        {
            LoadRows(typeof(RipcordTable), names, ",\"EnvironmentToEnabledMapping\":{\"dev\":true,\"prod\":false},\"DefaultValue\":true");
        }

        /// <summary>
        /// A table of static data objects with one row per name (only its DataID, plus the given JSON fields).
        /// </summary>
        public void LoadRows(Type table, string[] names, string fields = "")
        {
            var rows = names.Select(name =>
            {
                var did = DataID.GetOrCreate(name);
                return "\"" + did.ID + "\":{\"DID\":" + JsonConvert.SerializeObject(did) + fields + "}";
            });
            Load(table, "{\"Objects\":{" + string.Join(",", rows) + "}}");
        }

        public void LoadTable(Type table, (string Name, object Fields)[] rows)
        {
            var objects = new Newtonsoft.Json.Linq.JObject();
            foreach (var (name, fields) in rows)
            {
                var did = DataID.GetOrCreate(name);
                var row = fields == null ? new Newtonsoft.Json.Linq.JObject() : Newtonsoft.Json.Linq.JObject.FromObject(fields);
                row["DID"] = Newtonsoft.Json.Linq.JToken.Parse(JsonConvert.SerializeObject(did));
                objects[did.ID.ToString()] = row;
            }
            var json = new Newtonsoft.Json.Linq.JObject { ["Objects"] = objects };
            if (table == typeof(GameConstantTable) || table == typeof(ItemTable))
            {
                // Always loaded (empty) by the constructor: the rows go into the loaded table.
                object loaded = typeof(StaticDataProvider).GetMethod("Get", Type.EmptyTypes).MakeGenericMethod(table).Invoke(null, null);
                JsonUtils.IncludeDefaultsSerializer.Populate(json.CreateReader(), loaded);
                return;
            }
            Load(table, json.ToString());
        }

        public void Load(Type table, string json)
        {
            string path = Path.Combine(Path.GetTempPath(), table.Name + "." + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json);
            files.Add(path);
            provider.LoadType(table, new[] { path });
        }

        public void Dispose()
        {
            GameStaticDataProvider.Locator = previousLocator;
            dataIDService.Dispose();
            DataIDService.Current = previousDataIDService;
            foreach (var file in files) File.Delete(file);
        }
    }

    /// <summary>
    /// Runs queued work at once like ImmediateUnityTaskScheduler, for models that start a coroutine when built:
    /// with no frame loop a coroutine is accepted and never stepped.
    /// </summary>
    public sealed class NoFrameUnityTaskScheduler : IUnityTaskScheduler
    {
        public bool IsUnityThread => true;
        public event EventHandler<EventArgs> Update { add { } remove { } }
        public event EventHandler<EventArgs> Paused { add { } remove { } }
        public event EventHandler<EventArgs> Unpaused { add { } remove { } }
        public event EventHandler<EventArgs> Exiting { add { } remove { } }
        public UnityCoroutine StartCoroutine(Func<System.Collections.IEnumerator> generator) => null;
        public void QueueTask(Action action) => action();
    }
}
