using System;
using System.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>
    /// Turbine.Threading.Tasks: the game's IUnityTaskScheduler (as GameBase creates it) brings work from other threads
    /// onto the Unity thread and forwards the player's update and pause to the services that listen.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class UnityTaskSchedulerTests : IDisposable
    {
        private readonly UnityTaskScheduler scheduler;

        public UnityTaskSchedulerTests()
        {
            // A fresh host, as GameBase.Initialize makes one on the Unity thread.
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();
            scheduler = new UnityTaskScheduler();
        }

        public void Dispose()
        {
            scheduler.Dispose();
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
        }

        [Fact]
        public void WorkQueuedFromAnotherThread_RunsOnTheUnityThreadInTheNextFrame()
        {
            var unityThread = Thread.CurrentThread.ManagedThreadId;
            int? ranOn = null;
            bool? workerIsUnityThread = null;
            var worker = new Thread(() =>
            {
                workerIsUnityThread = scheduler.IsUnityThread;
                scheduler.QueueTask(() => ranOn = Thread.CurrentThread.ManagedThreadId);
            });
            worker.Start();
            Assert.True(worker.Join(TimeSpan.FromSeconds(10)));
            Assert.False(workerIsUnityThread);
            Assert.Null(ranOn);

            UnityPlayerLoop.RunFrame();
            Assert.Equal(unityThread, ranOn);

            // A promise continued on the Unity thread resolves a frame later, from a coroutine.
            var yielded = UnityDeferred.Yield();
            Assert.False(yielded.IsSucceeded);
            UnityPlayerLoop.RunFrame();
            UnityPlayerLoop.RunFrame();
            Assert.True(yielded.IsSucceeded);
        }

        [Fact]
        public void UpdateAndPauseEvents_FollowThePlayer_UntilTheListenersLeave()
        {
            IUnityTaskScheduler events = scheduler;
            int updates = 0, pauses = 0, resumes = 0;
            EventHandler<EventArgs> onUpdate = (sender, e) => updates++;
            events.Update += onUpdate;
            events.Paused += (sender, e) => pauses++;
            events.Unpaused += (sender, e) => resumes++;

            UnityPlayerLoop.RunFrame();
            UnityPlayerLoop.RunFrame();
            UnityPlayerLoop.SendApplicationPause(true);
            UnityPlayerLoop.SendApplicationPause(false);
            Assert.Equal(2, updates);
            Assert.Equal(1, pauses);
            Assert.Equal(1, resumes);

            events.Update -= onUpdate;
            UnityPlayerLoop.RunFrame();
            Assert.Equal(2, updates);
        }
    }
}
