/*
 * Drives a GameComponent through UnityPlayerLoop frames and checks the game it creates: the
 * services it registers, and initialization methods run in ascending Order whatever their
 * visibility or parameters. It also checks that initialization waits on a returned promise, that a
 * failure is reported, and that the game is torn down when its object is destroyed. StartGame adds
 * the component to a new tracked GameObject and runs one frame so that Start executes. Dispose
 * destroys every tracked object and runs a frame so destruction completes, then resets
 * TestGame.Loading and LogManager.Current so the next test starts clean.
 */
using System;
using System.Collections.Generic;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using Xunit;
using IUnityEnvironment = global::Turbine.Unity.IUnityEnvironment;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>
    /// Turbine.Game: a game starts as the Bootstrap scene starts RoninGame: a GameComponent on a game object,
    /// started by the player loop, creates the game, which builds its services and runs its
    /// [InitializationMethod]s by Order, waiting for the promises they return.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class GameBaseTests : IDisposable
    {
        /// <summary>
        /// Records each initialization step in Calls. The method parameters are filled from the
        /// game's services, and the recorded strings compare them with the game's own properties.
        /// </summary>
        public class TestGame : GameBase
        {
            /// <summary>
            /// Static because the component creates the game, not the test. When it is null,
            /// LoadContent returns null and initialization finishes in the same frame.
            /// </summary>
            public static Deferred Loading;
            public readonly List<string> Calls = new List<string>();

            [InitializationMethod(Order = 10)]
            protected IPromise LoadContent(global::Turbine.Game.IGame game, IUnityTaskScheduler scheduler)
            {
                // Records "True:True" when the injected IGame is this game and the scheduler is
                // the game's own UnityTaskScheduler.
                Calls.Add("content:" + (game == this) + ":" + (scheduler == UnityTaskScheduler));
                return Loading?.Promise;
            }

            /// <summary>
            /// Order -1000 runs first. InitializeServices, with no Order given, runs between this
            /// method and Order 10, as the expected Calls show.
            /// </summary>
            [InitializationMethod(Order = -1000)]
            protected void InitializeLogging(IUnityEnvironment environment)
            {
                Calls.Add("logging:" + (environment == UnityEnvironment));
            }

            [InitializationMethod]
            private void InitializeServices()
            {
                Calls.Add("services");
            }

            protected override void OnInitialized()
            {
                // The expected Calls show IsInitialized is still false at this point, before
                // base.OnInitialized runs.
                Calls.Add("initialized:" + IsInitialized);
                base.OnInitialized();
            }
        }

        public class TestGameComponent : GameComponent<TestGame>
        {
        }

        private readonly List<GameObject> gameObjects = new List<GameObject>();

        public void Dispose()
        {
            TestGame.Loading = null;
            foreach (var gameObject in gameObjects)
            {
                UnityObject.Destroy(gameObject);
            }

            gameObjects.Clear();
            UnityPlayerLoop.RunFrame();
            LogManager.Current = null;
        }

        private TestGameComponent StartGame(string name)
        {
            var gameObject = new GameObject(name);
            gameObjects.Add(gameObject);
            var component = gameObject.AddComponent<TestGameComponent>();
            // One frame lets the player loop call Start, which creates the game.
            UnityPlayerLoop.RunFrame();
            return component;
        }

        [Fact]
        public void Start_BuildsTheServicesAndRunsTheInitializationMethodsInOrder()
        {
            var component = StartGame("Game");
            var game = component.Game;

            Assert.NotNull(game);
            Assert.Same(game, GameBase.Instance);
            Assert.Same(game, game.ServiceProvider.GetService(typeof(global::Turbine.Game.IGame)));
            Assert.Same(game, game.ServiceProvider.GetService(typeof(TestGame)));
            // Order -1000, then the unordered method, then Order 10, then OnInitialized.
            Assert.Equal(new[] { "logging:True", "services", "content:True:True", "initialized:False" }, game.Calls);
            Assert.True(game.IsInitialized);
            Assert.True(MonoBehaviourHost.IsInitialized);

            // Destroying the game's object disposes the game and shuts the host down.
            UnityObject.Destroy(component.gameObject);
            // Destroy only takes effect after a frame.
            UnityPlayerLoop.RunFrame();
            Assert.Null(GameBase.Instance);
            Assert.False(MonoBehaviourHost.IsInitialized);
        }

        [Fact]
        public void Initialization_WaitsForReturnedPromises_AndReportsAFailure()
        {
            TestGame.Loading = new Deferred();
            var game = StartGame("Game").Game;
            var initialized = 0;
            // Subscribing after start is still in time, because initialization is waiting on
            // Loading.
            game.Initialized += (sender, e) => initialized++;

            Assert.False(game.IsInitialized);
            TestGame.Loading.Succeed();
            Assert.True(game.IsInitialized);
            Assert.Equal(1, initialized);

            // Tears down the first game partway through the test so a second one can start as the
            // only instance.
            Dispose();
            TestGame.Loading = new Deferred();
            game = StartGame("Game").Game;
            Exception error = null;
            game.InitializationError += (sender, e) => error = e.Exception;

            // The failure reaches InitializationError and the game stays uninitialized.
            TestGame.Loading.Fail(new InvalidOperationException("no network"));
            Assert.False(game.IsInitialized);
            Assert.Contains("no network", error?.Message);
        }

        [Fact]
        public void ASecondGameComponent_DestroysItsOwnObject_AndLeavesTheRunningGame()
        {
            var first = StartGame("Game #1");
            var second = StartGame("Game #2");
            // The extra frame lets the second component's Destroy of its own object complete.
            UnityPlayerLoop.RunFrame();

            // A destroyed Unity object compares equal to null through Unity's == operator even
            // though the reference is not null, so Assert.Null would fail here.
            Assert.True(second == null);
            Assert.Null(second.Game);
            Assert.Same(first, GameComponent<TestGame>.Instance);
            Assert.Same(first.Game, GameBase.Instance);
        }
    }
}
