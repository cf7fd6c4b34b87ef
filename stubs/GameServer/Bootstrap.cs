// Stands in for the game's servers: the bootstrap and content servers. Serves the buildmap and the environment (naming
// this server's own address for every service the game locates), the asset resource database (only the tutorial's
// content and the world map's deco tree root, terrain chunks and POI data, each with its bundle) and the static data database
// with its files: one table of each static data type the game declares, holding the rows of its data file
// Data/StaticData/<table type name>.json where one exists (see StaticDataRows) and empty otherwise, the localisation
// text and the environment logging configuration from Data/. The databases are written with the game's own formats
// (AssetBinaryFormats / StaticResourceBinaryFormats).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine.Assets;
using Turbine.Resources;
using Turbine.StaticResources;

namespace StandIns
{
    internal sealed class Bootstrap
    {
        public const string BootstrapPath = "bootstrap/";
        public const string EnvironmentName = "qa";
        public const string StaticDataVersion = "1";
        private const string DeviceDirectory = "default";

        /// <summary>Environment property key -> service path under /svc/ (the keys the game's reservations name).</summary>
        public static readonly string[] ServiceKeys =
        {
            "auth", "idmap", "logupload", "supportticket", "event", "ripcord", "game-player-info", "playerinfo",
            "property-cache", "quest", "map", "march", "march-validation", "scouting", "healing", "stamina", "allegiance",
            "offer", "chat", "item", "troop", "building", "boost", "crafting", "research", "harvest", "rally",
            "seats-of-power", "teleport", "daily-reward", "referral", "activity-scheduler", "ingamestore", "push", "combat",
            "logs",
        };

        private readonly Uri baseUri;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly Dictionary<string, byte[]> staticFiles = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public Bootstrap(Uri baseUri)
        {
            this.baseUri = baseUri;
            this.files["/" + BootstrapPath + "buildmap.json"] = Encoding.UTF8.GetBytes(this.BuildMap().ToString());
            this.files["/env/environment.json"] = Encoding.UTF8.GetBytes(Environment().ToString());

            // Content is not versioned here: the environment names no directory and the versions no content id.
            string content = $"/content/{DeviceDirectory}/";
            var assets = new ResourceDatabase();
            this.AddTutorialContent(assets, content);
            this.AddMapContent(assets, content);
            this.files[content + "AssetBundles.dat.metadata.json"] = Encoding.UTF8.GetBytes(
                new JObject { ["createdOn"] = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToString("s") }.ToString());
            this.files[content + "AssetBundles-v2.dat"] = Write(assets, Turbine.Resources.AssetBinaryFormats.ResourceDatabaseVersions[2]);
            this.files[content + "AssetBundles.dat"] = Write(assets, Turbine.Resources.AssetBinaryFormats.ResourceDatabaseVersions[1]);

            StaticResourceDatabase staticData = this.StaticData();
            string statics = $"/static/{StaticDataVersion}/";
            this.files[statics + "StaticData-v2.dat"] = Write(staticData, StaticResourceBinaryFormats.ResourceDatabaseVersions[2]);
            foreach (KeyValuePair<string, byte[]> file in this.staticFiles)
            {
                this.files[statics + file.Key] = file.Value;
            }
        }

        public Reply TryServe(string path)
        {
            byte[] bytes;
            if (!this.files.TryGetValue(path, out bytes))
            {
                return null;
            }
            string extension = Path.GetExtension(path);
            return Reply.Bytes(bytes, extension == ".json" ? "application/json" : extension == ".txt" || extension == ".config" ? "text/plain" : "application/octet-stream");
        }

        private string Url(string scheme, string path) =>
            new UriBuilder(this.baseUri) { Scheme = scheme, Path = path }.Uri.ToString();

        private JObject BuildMap()
        {
            return new JObject
            {
                ["versions"] = new JArray
                {
                    new JObject { ["id"] = "*", ["environment"] = EnvironmentName, ["description"] = "Every client version", ["enabled"] = true },
                },
                ["environments"] = new JArray
                {
                    this.EnvironmentEntry(EnvironmentName, (scheme, path) => this.Url(scheme, path)),
                    // The game's own hook for a private server stack: persistentDataPath/mgp-in-a-box.txt holds the
                    // host (and port) that replaces the placeholder.
                    this.EnvironmentEntry("mgp-in-a-box", (scheme, path) => $"{scheme}://{{{{.HOST_MACHINE_NAME}}}}/{path}"),
                },
            };
        }

        private JObject EnvironmentEntry(string id, Func<string, string, string> url)
        {
            var properties = new JObject { ["UseCache"] = "true" };
            foreach (string key in ServiceKeys)
            {
                properties[key] = url("http", $"svc/{key}/");
            }
            properties["feed"] = url("ws", "feed/");
            return new JObject
            {
                ["id"] = id,
                ["content"] = url("http", "content/"),
                ["envconfig"] = url("http", "env/"),
                ["staticData"] = url("http", "static/{StaticDataVersion}/"),
                ["properties"] = properties,
            };
        }

        private static JObject Environment()
        {
            var mappings = new JArray();
            foreach (string platform in new[] { "Android", "iOS", "Windows" })
            {
                mappings.Add(new JObject { ["platform"] = platform, ["directory"] = DeviceDirectory, ["devices"] = new JArray("Default") });
            }
            return new JObject { ["environment"] = EnvironmentName, ["deviceMappings"] = mappings };
        }

        /// <summary>
        /// The tutorial's content asset (each FTUE sequence's ContentAsset, from its data file) in a bundle of the
        /// group the tutorial loads, served where the client asks for it (the bundle id + ".unity3d"); the Unity
        /// stand-in gives a bundle's assets as blank placeholders, so the file holds only the asset's path.
        /// </summary>
        private void AddTutorialContent(ResourceDatabase assets, string content)
        {
            string rows = Path.Combine(AppContext.BaseDirectory, "Data", "StaticData", nameof(FTUESequenceTable) + ".json");
            if (!File.Exists(rows))
            {
                return;
            }
            var sequences = (FTUESequenceTable)StaticDataRows.Read(typeof(FTUESequenceTable), File.ReadAllText(rows));
            foreach (string asset in sequences.Values.Select(s => s.ContentAsset).Distinct())
            {
                var bundleId = new ResourceId("ftue/" + asset);
                string sourcePath = "Assets/FTUE/" + asset + ".prefab";
                this.AddBundle(assets, content, bundleId, "Assets/FTUE/" + asset, "FTUE", Encoding.UTF8.GetBytes(sourcePath), (asset, sourcePath));
            }
        }

        /// <summary>
        /// The world map's content that the map models load when they are built: the deco layer's tree root, an
        /// empty tree written in the game's deco tree format, as a text asset in a bundle of its own (a zip archive,
        /// which the Unity stand-in reads text assets from); the terrain layer's chunks (AddTerrainChunks); and the
        /// POI layer's data (AddPoiData).
        /// </summary>
        private void AddMapContent(ResourceDatabase assets, string content)
        {
            string rows = Path.Combine(AppContext.BaseDirectory, "Data", "StaticData", nameof(MapLayerMetadataTable) + ".json");
            if (!File.Exists(rows))
            {
                return;
            }
            var layers = (MapLayerMetadataTable)StaticDataRows.Read(typeof(MapLayerMetadataTable), File.ReadAllText(rows));
            RStarLayerMetadata deco = layers.GetLayerMetadata<RStarLayerMetadata>(MapLayerType.Deco_Persistent);
            using (Stream root = new DirectAtlasDecoTreeBinarySerializer(deco.IDAtlas).Serialize(new RStarTree<HierarchicalRStarLeaf>()))
            {
                this.AddMapAsset(assets, content, deco.RootFilename, root);
            }
            this.AddTerrainChunks(assets, content, layers.GetLayerMetadata<ByteAtlasMapLayerMetadata>(MapLayerType.Terrain));
            this.AddPoiData(assets, content);
        }

        /// <summary>
        /// The POI layer's data (PoiMapLayer.Filename): one PoiObject for each seat of power of Data/MapNodes.json,
        /// its SeatOfPowerTable row's DataID over the node's extents, in an R*-tree written as the map editor's
        /// PoiLayerSerializer writes it (CompactJsonSerializer), as a text asset in a bundle of its own.
        /// </summary>
        private void AddPoiData(ResourceDatabase assets, string content)
        {
            string rows = Path.Combine(AppContext.BaseDirectory, "Data", "StaticData", nameof(SeatOfPowerTable) + ".json");
            string nodes = Path.Combine(AppContext.BaseDirectory, "Data", "MapNodes.json");
            var seats = File.Exists(rows) ? (SeatOfPowerTable)StaticDataRows.Read(typeof(SeatOfPowerTable), File.ReadAllText(rows)) : new SeatOfPowerTable();
            var pois = new RStarTree<IMapObject>();
            foreach (JObject node in File.Exists(nodes) ? JArray.Parse(File.ReadAllText(nodes)) : new JArray())
            {
                SeatOfPowerMetadata seat;
                if (seats.TryGet(DataID.GetOrCreate((string)node["node_def"]), out seat))
                {
                    JToken location = node["location"];
                    pois.Add(new PoiObject(seat.DID, new MapRect((int)location["x"], (int)location["y"], (int)location["w"], (int)location["h"])));
                }
            }
            using (Stream data = new CompactJsonSerializer().Serialize(pois))
            {
                this.AddMapAsset(assets, content, PoiMapLayer.Filename, data);
            }
        }

        /// <summary>A map asset as a text asset in a bundle of its own, "map/&lt;name&gt;", listed in the asset database.</summary>
        private void AddMapAsset(ResourceDatabase assets, string content, string name, Stream data)
        {
            string sourcePath = "Assets/Map/" + name + ".bytes";
            byte[] bundle;
            using (var archive = new MemoryStream())
            {
                using (var zip = new ZipArchive(archive, ZipArchiveMode.Create))
                using (Stream entry = zip.CreateEntry(sourcePath).Open())
                {
                    data.CopyTo(entry);
                }
                bundle = archive.ToArray();
            }
            var bundleId = new ResourceId("map/" + name);
            this.AddBundle(assets, content, bundleId, "Assets/Map/" + name, "Map", bundle, (name, sourcePath));
        }

        /// <summary>
        /// Every chunk of the terrain layer (named as MapCoordToChunkNameTranslator names them: the prefix, then the
        /// chunk's column and row) filled with the first tile of the layer's atlas, of the terrain type the tile is
        /// named for (each terrain type's one-type tile, as TerrainTileSelectionTable names it), written in the game's
        /// terrain chunk format, as text assets in one bundle.
        /// </summary>
        private void AddTerrainChunks(ResourceDatabase assets, string content, ByteAtlasMapLayerMetadata terrain)
        {
            DataID tileId;
            terrain.IDAtlas.TryGetDIDByAtlasID(0, out tileId);
            var tile = new SerializableTerrainTile((TerrainType)Enum.Parse(typeof(TerrainType), tileId.Name), new TerrainDisplayTile(tileId), false);
            var bundleId = new ResourceId("map/" + MapUtils.TERRAIN_BUNDLE_ID);
            var chunks = new List<(string name, string sourcePath)>();
            byte[] bundle;
            using (var archive = new MemoryStream())
            {
                using (var zip = new ZipArchive(archive, ZipArchiveMode.Create))
                {
                    for (int row = 0; row * terrain.ChunkSize.y <= terrain.MaxCoords.y; ++row)
                    {
                        for (int col = 0; col * terrain.ChunkSize.x <= terrain.MaxCoords.x; ++col)
                        {
                            var min = new MapCoord(col * terrain.ChunkSize.x, row * terrain.ChunkSize.y);
                            var max = new MapCoord(Math.Min(min.x + terrain.ChunkSize.x - 1, terrain.MaxCoords.x), Math.Min(min.y + terrain.ChunkSize.y - 1, terrain.MaxCoords.y));
                            var tiles = new SerializableTerrainTile[(int)(max.x - min.x) + 1, (int)(max.y - min.y) + 1];
                            for (int x = 0; x < tiles.GetLength(0); ++x)
                            {
                                for (int y = 0; y < tiles.GetLength(1); ++y)
                                {
                                    tiles[x, y] = tile;
                                }
                            }
                            var chunk = new ToolsShared.MapGeneration.GeneratedTerrainChunk(new TerrainChunk(new MapRect(min, max.x - min.x, max.y - min.y), tiles), terrain.IDAtlas);
                            string name = new MapCoordToChunkNameTranslator(terrain.ChunkSize, terrain.ChunkFilenamePrefix).Translate(min);
                            string sourcePath = "Assets/Map/Terrain/" + name + ".bytes";
                            using (Stream entry = zip.CreateEntry(sourcePath).Open())
                            using (Stream bytes = new ToolsShared.MapGeneration.TerrainChunkBinarySerializer().Serialize(chunk))
                            {
                                bytes.CopyTo(entry);
                            }
                            chunks.Add((name, sourcePath));
                        }
                    }
                }
                bundle = archive.ToArray();
            }
            this.AddBundle(assets, content, bundleId, "Assets/Map/Terrain", "Map", bundle, chunks.ToArray());
        }

        /// <summary>A bundle served under the content address and listed in the asset database with the assets it holds.</summary>
        private void AddBundle(ResourceDatabase assets, string content, ResourceId bundleId, string bundlePath, string group, byte[] bundle,
            params (string name, string sourcePath)[] contents)
        {
            string sha1;
            using (SHA1 hash = SHA1.Create())
            {
                sha1 = string.Concat(hash.ComputeHash(bundle).Select(b => b.ToString("x2")));
            }
            this.files[content + bundleId.NormalizedValue + ".unity3d"] = bundle;
            assets.AddEntry(new AssetBundleResourceDatabaseEntry(bundleId, 1, bundlePath, sha1, 0u, bundle.Length, sha1,
                new List<ResourceId>(), new List<ResourceId> { group }));
            foreach (var (name, sourcePath) in contents)
            {
                assets.AddEntry(new AssetInfoResourceDatabaseEntry(name, 1, sourcePath, sha1, bundleId));
            }
        }

        private StaticResourceDatabase StaticData()
        {
            var database = new StaticResourceDatabase();

            // One empty table of every static data type the game declares, as the game's serializer writes it.
            Type tableInterface = typeof(IStaticDataTable);
            IEnumerable<Type> tableTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == "Game" || a == tableInterface.Assembly)
                .Distinct()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => tableInterface.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null
                    && (typeof(ISimpleStaticDataTable).IsAssignableFrom(t) || typeof(IMultiFileStaticDataTable).IsAssignableFrom(t)));
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            foreach (Type type in tableTypes.OrderBy(t => t.FullName))
            {
                string json;
                string rows = Path.Combine(data, "StaticData", type.Name + ".json");
                try
                {
                    object table = File.Exists(rows) ? StaticDataRows.Read(type, File.ReadAllText(rows)) : Activator.CreateInstance(type);
                    using (var writer = new StringWriter())
                    {
                        JsonUtils.IncludeDefaultsSerializer.Serialize(writer, table);
                        json = writer.ToString();
                    }
                }
                catch (Exception exc)
                {
                    if (File.Exists(rows))
                    {
                        Console.Error.WriteLine($"GameServer: can't read {rows}: {exc.Message}");
                    }
                    continue;
                }
                string file = type.Name + ".json";
                this.AddFile(database, file, Encoding.UTF8.GetBytes(json));
                database.AddEntry(new StaticResourceDatabaseGroupEntry(type.FullName, type, new[] { file }));
            }

            // Localisation text (<locale>.txt, LDC) and the environment logging configurations, from Data/.
            if (Directory.Exists(data))
            {
                foreach (string path in Directory.GetFiles(data, "*.txt"))
                {
                    this.AddFile(database, Path.GetFileName(path), File.ReadAllBytes(path));
                }
                string logging = Path.Combine(data, "NLog-Environment.config");
                if (File.Exists(logging))
                {
                    foreach (string group in new[] { "logging", "logging_dev", "logging_prod" })
                    {
                        string file = group + ".config";
                        this.AddFile(database, file, File.ReadAllBytes(logging));
                        database.AddEntry(new StaticResourceDatabaseGroupEntry(group, null, new[] { file }));
                    }
                }
            }
            return database;
        }

        private void AddFile(StaticResourceDatabase database, string file, byte[] bytes)
        {
            string sha1;
            using (SHA1 hash = SHA1.Create())
            {
                sha1 = string.Concat(hash.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
            this.staticFiles[file] = bytes;
            database.AddEntry(new StaticResourceDatabaseEntry(file, sha1, "StaticData/" + file, bytes.Length, 1));
        }

        private static byte[] Write(IResourceDatabase database, Turbine.IO.IObjectFormat<IResourceDatabase> format)
        {
            using (var stream = new MemoryStream())
            {
                database.ToStream(stream, format);
                return stream.ToArray();
            }
        }
    }
}
