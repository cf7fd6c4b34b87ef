/*
 * Drives the city UI's panel stack against real Unity objects. The constructor swaps in a service
 * provider, a static data provider with a one-row panel table and a cached panel prefab, then
 * builds the stack with its default panel. Each test pushes and pops through the stack and reads
 * the state back from the stack, the panels and the PanelViewService. The three globals it
 * replaces are captured by field initializers, which run before the constructor, and Dispose puts
 * them back. The shared xUnit collection keeps these tests from running in parallel with the other
 * classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Turbine.Unity;
using GameClient;
using GameShared;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Threading.Tasks;
using UnityEngine;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Screens
{
    /// <summary>
    /// GameClient: the city UI's PanelViewStack opens a panel through the PanelViewService, which
    /// creates it from the panel's configured prefab (static data PanelConfigTable) under the stack;
    /// the stack shows the panel on top and hides the default panel, and a pop brings the default
    /// panel back and keeps the popped panel hidden for reuse.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class PanelStackTests : IDisposable
    {
        /// <summary>The game's static data provider, holding only the tables a test injects.</summary>
        private class InjectedStaticData : GameStaticDataProvider
        {
        }

        /// <summary>
        /// Each of these three values is captured before the constructor replaces it, so Dispose
        /// can hand later test classes the globals they had.
        /// </summary>
        private readonly Func<IServiceProvider> previousServices = ServiceProvider.Locator;
        private readonly Func<GameStaticDataProvider> previousStaticData = GameStaticDataProvider.Locator;
        private readonly DataIDService previousDataIDs = DataIDService.Current;
        private readonly DataIDService dataIDs;
        private readonly UnityTaskScheduler scheduler;
        private readonly PanelViewService panelService;
        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly PanelViewStack stack;
        private readonly PanelView defaultPanel;

        public PanelStackTests()
        {
            // Restarts the host so state left by an earlier test class does not carry over; a
            // frame runs between shutdown and initialize so the shutdown settles before a fresh
            // host starts.
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();
            scheduler = new UnityTaskScheduler();
            // PanelViewService is registered as a singleton, so the instance resolved below is the
            // one the stack ends up linked to, as the first test checks with Assert.Same.
            var services = ServiceProvider.Build(s => s
                .AddSingleton<IUnityTaskScheduler>(scheduler)
                .AddSingleton<PanelViewService>());
            // Set before the stack is built below, so the stack is created while this provider is
            // current.
            ServiceProvider.Locator = () => services;
            panelService = services.GetRequiredService<PanelViewService>();

            // The panels' static data: the building info panel and its prefab.
            dataIDs = new DataIDService();
            var panels = new PanelConfigTable();
            var ec = ErrorCollector.CreateRoot("Panels");
            // One header row and one data row: the row's PanelType, BuildingInfo, is the key the
            // prefab is cached under below, and its Prefab value is what the first test reads back
            // from the pushed panel's PanelConfig.
            panels.ImportWorksheets(null, new Dictionary<string, string[,]>
            {
                {
                    "Panels", new[,]
                    {
                        { "Name", "Prefab", "PanelType", "Preload", "Instantiate", "Priority", "Disables Camera", "Parent", "DialogModelData", "DialogModelName" },
                        { "BuildingInfoPanel", "BuildingInfoPanel", "BuildingInfo", "TRUE", "FALSE", "1", "FALSE", null, null, null },
                    }
                },
            }, ec);
            // Throws here if the sheet did not import cleanly, so a bad table fails the
            // constructor rather than a later push.
            ec.ThrowErrors();
            var staticData = new InjectedStaticData();
            staticData.InjectStaticDataTable(panels);
            GameStaticDataProvider.Locator = () => staticData;

            // The panel prefab, as the preload leaves it in the service's prefab cache.
            var prefab = UnityPlayerLoop.CreatePrefab("BuildingInfoPanel");
            // The prefab gets a RectTransform, like the stack and the default panel, and a
            // PanelView, which is what a push resolves to.
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<PanelView>();
            objects.Add(prefab);
            // Written straight into the service's cache under the row's PanelType, so pushes find
            // the prefab without loading any asset.
            panelService.prefabDictionary[PanelType.BuildingInfo] = prefab;

            // The UI scene's stack with its default panel (the city HUD).
            var stackObject = new GameObject("PanelViewStack", typeof(RectTransform));
            objects.Add(stackObject);
            // Kept inactive while it is assembled: Unity runs Awake and OnEnable of components
            // added to an active object at once, so the stack's startup waits until its
            // defaultPanel field is set.
            stackObject.SetActive(false);
            defaultPanel = new GameObject("CityHUD", typeof(RectTransform)).AddComponent<PanelView>();
            defaultPanel.transform.SetParent(stackObject.transform);
            stack = stackObject.AddComponent<PanelViewStack>();
            // The field is private and serialized, as a scene asset would fill it, so reflection
            // sets it before activation.
            typeof(PanelViewStack).GetField("defaultPanel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stack, defaultPanel);
            stackObject.SetActive(true);
            // One frame lets Start-time setup run before any test pushes.
            UnityPlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            foreach (var gameObject in objects)
                UnityObject.Destroy(gameObject);
            // Unity destroys objects at the end of a frame, so the globals are restored only after
            // this frame and components torn down in it still see this test's providers.
            UnityPlayerLoop.RunFrame();
            GameStaticDataProvider.Locator = previousStaticData;
            ServiceProvider.Locator = previousServices;
            // The test's DataIDService is disposed and the one captured at construction becomes
            // current again.
            dataIDs.Dispose();
            DataIDService.Current = previousDataIDs;
            scheduler.Dispose();
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
        }

        [Fact]
        public void APushedPanel_IsCreatedUnderTheStackAndShownOnTop_AndAPopBringsBackTheDefaultPanel()
        {
            // The stack has registered with the service during startup, and the default panel
            // shows before any push.
            Assert.Same(stack, panelService.PanelViewStack);
            Assert.True(defaultPanel.IsShowing);

            // The push completes over a frame, so one frame runs before the promise is read.
            var pushed = stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.BuildingInfo });
            UnityPlayerLoop.RunFrame();

            Assert.True(pushed.IsSucceeded);
            var panel = pushed.Result;
            // StackSize counts only pushed panels, not the default panel.
            Assert.Equal(1, stack.StackSize);
            Assert.Equal(PanelType.BuildingInfo, stack.CurrentPanelType);
            Assert.Same(panel, stack.CurrentPanelView);
            // The service instantiates the prefab under the stack's own transform.
            Assert.Same(stack.transform, panel.transform.parent);
            Assert.Equal("BuildingInfoPanel", panel.PanelConfig.Prefab);
            Assert.True(panel.IsShowing && panel.gameObject.activeSelf);
            Assert.False(defaultPanel.IsShowing || defaultPanel.gameObject.activeSelf);

            stack.PopPanel();
            UnityPlayerLoop.RunFrame();

            Assert.Equal(0, stack.StackSize);
            // With nothing pushed, the current type reads Empty even though the default panel is
            // showing.
            Assert.Equal(PanelType.Empty, stack.CurrentPanelType);
            Assert.False(panel.IsShowing || panel.gameObject.activeSelf);
            Assert.True(defaultPanel.IsShowing && defaultPanel.gameObject.activeSelf);

            // The popped panel stays hidden in the service and the next push shows it again.
            Assert.Same(panel, panelService.GetHiddenPanel(PanelType.BuildingInfo));
            var pushedAgain = stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.BuildingInfo });
            UnityPlayerLoop.RunFrame();
            Assert.Same(panel, pushedAgain.Result);
            // Two children, the default panel and the one reused panel; a second instance would
            // make three.
            Assert.Equal(2, stack.transform.childCount);
        }

        [Fact]
        public void ASecondPushInTheSameFrame_IsRefused_AndTheFirstPanelStaysOnTop()
        {
            // Both pushes happen with no frame between them, so the second arrives while the first
            // is still in progress.
            var first = stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.BuildingInfo });
            var second = stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.BuildingInfo });

            // The first promise has already succeeded before any frame runs, yet the stack still
            // counts the push as in progress until the frame ends.
            Assert.True(first.IsSucceeded);
            Assert.True(second.IsFailed);
            Assert.Contains("Panel push already in progress", second.Exception.Message);
            // The refused push leaves the stack at one panel.
            Assert.Equal(1, stack.StackSize);

            // The push is done at the end of the frame; then the stack takes pushes again.
            UnityPlayerLoop.RunFrame();
            Assert.False(stack.PushPanelPromisePending);
        }

        [Fact]
        public void APanelPoppedWhileItAnimatesIn_StillFinishesItsPush()
        {
            // The panel animates in and out over half a second (PanelAnimator with its clips).
            var prefab = panelService.prefabDictionary[PanelType.BuildingInfo];
            // Added to the cached prefab, so the panel the push instantiates carries the animator
            // and its clips.
            prefab.AddComponent<Animation>();
            var animator = prefab.AddComponent<PanelAnimator>();
            // Both clips are private fields, set by reflection to 0.5 seconds each.
            foreach (var clip in new[] { "showAnimation", "hideAnimation" })
                typeof(PanelAnimator).GetField(clip, BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(animator, new AnimationClip { name = clip, length = 0.5f });

            var pushed = stack.PushPanelDeferred(new PanelOptions { panelType = PanelType.BuildingInfo });
            // After 0.1 seconds the 0.5 second show clip is still playing, so the push has not
            // settled.
            UnityPlayerLoop.RunFrame(0.1f);
            Assert.True(pushed.IsPending);
            stack.PopPanel();
            // Ten more frames of 0.1 seconds bring the total to 1.1 seconds, past the 1.0 seconds
            // the two clips take even when played one after the other.
            for (int i = 0; i < 10; i++)
                UnityPlayerLoop.RunFrame(0.1f);

            Assert.True(pushed.IsSucceeded);
            Assert.False(stack.PushPanelPromisePending);
            // The push still succeeds, and the pop takes effect as well: the panel ends hidden and
            // inactive.
            Assert.False(pushed.Result.IsShowing || pushed.Result.gameObject.activeSelf);
        }
    }
}
