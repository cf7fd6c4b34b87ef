using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;

namespace Game.Tests.GameShared
{
    /// <summary>
    /// Shared set-up for the game-rules tests: worksheets as the importers read them, and the
    /// process-wide locators the game code reads static data and services through.
    /// </summary>
    internal static class Support
    {
        /// <summary>
        /// A worksheet as the importer receives it: row 0 the headers, column 0 the row names,
        /// blank cells null.
        /// </summary>
        public static string[,] Sheet(params string[][] rows)
        {
            var sheet = new string[rows.Length, rows[0].Length];
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet[r, c] = string.IsNullOrEmpty(rows[r][c]) ? null : rows[r][c];
            return sheet;
        }

        /// <summary>
        /// A corners-to-tiles table with a row for every combination of the given types, imported
        /// from its worksheet.
        /// </summary>
        public static TerrainTileSelectionTable TerrainTiles(params TerrainType[] types)
        {
            var rows = new List<string[]> { new[] { "Name", "Bottom Right", "Bottom Left", "Top Left", "Top Right", "Tile Prefab" } };
            foreach (var br in types)
                foreach (var bl in types)
                    foreach (var tl in types)
                        foreach (var tr in types)
                            rows.Add(new[] { "row" + rows.Count, br.ToString(), bl.ToString(), tl.ToString(), tr.ToString(), string.Join("_", br, bl, tl, tr) });
            var table = new TerrainTileSelectionTable();
            var ec = ErrorCollector.CreateRoot("CornersToTiles");
            table.ImportWorksheets(null, new Dictionary<string, string[,]> { { "CornersToTiles", Sheet(rows.ToArray()) } }, ec);
            ec.ThrowErrors();
            return table;
        }

        /// <summary>
        /// Installs a static data provider (and a DataID service) for the duration of a test.
        /// </summary>
        public sealed class StaticDataContext : IDisposable
        {
            private readonly Func<GameStaticDataProvider> previousLocator = GameStaticDataProvider.Locator;
            private readonly DataIDService dataIDService = new DataIDService();

            public TestStaticDataProvider Provider { get; } = new TestStaticDataProvider();

            public StaticDataContext()
            {
                GameStaticDataProvider.Locator = () => Provider;
            }

            public void Dispose()
            {
                GameStaticDataProvider.Locator = previousLocator;
                dataIDService.Dispose();
            }
        }

        /// <summary>
        /// Installs a service provider built from the given registrations as the process-wide one
        /// for the duration of a test.
        /// </summary>
        public sealed class ServicesContext : IDisposable
        {
            private readonly Func<IServiceProvider> previousLocator = ServiceProvider.Locator;

            public ServicesContext(Action<IServiceCollection> configureServices)
            {
                var services = ServiceProvider.Build(configureServices);
                ServiceProvider.Locator = () => services;
            }

            public void Dispose()
            {
                ServiceProvider.Locator = previousLocator;
            }
        }

        /// <summary>
        /// The game's static data provider without a resource manager: tables are injected or
        /// loaded from files.
        /// </summary>
        public class TestStaticDataProvider : GameStaticDataProvider
        {
        }

        /// <summary>
        /// Stands in for the signed-in account: only the player ID is known.
        /// </summary>
        public class SignedInAccount : IAccountService
        {
            public SignedInAccount(Guid playerId)
            {
                PlayerId = playerId;
            }

            public Guid? PlayerId { get; }

            public event EventHandler<EventArgs> PlayerIdChanged { add { } remove { } }

            public IPromise<ISessionToken> GetSessionTokenDeferred() => throw new NotSupportedException();
            public IPromise InstantiatePlayerDeferred() => throw new NotSupportedException();
            public IPromise<IList<AccountInfo>> GetAssociatedAccountsDeferred() => throw new NotSupportedException();
            public IPromise AssociateAccountDeferred(AccountAccessInfo options) => throw new NotSupportedException();
            public IPromise<Guid?> GetPlayerId(AccountAccessInfo accountAccessInfo) => throw new NotSupportedException();
            public IPromise<IDictionary<Guid, AccountMetadata>> FindAssociatedPlayers(FindAssociatedPlayersRequest request) => throw new NotSupportedException();
            public IPromise SwitchAccountDeferred(AccountAccessInfo options) => throw new NotSupportedException();
        }
    }
}
