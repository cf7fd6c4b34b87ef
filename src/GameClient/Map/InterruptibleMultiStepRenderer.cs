/*
 * Attaches loaded map objects by running two kinds of setup steps on each one: all instant steps
 * run together in one queued batch, and each deferred step is queued as its own action that
 * finishes through a promise. Each object's progress lives in a DeferredAttachState in
 * pendingAttachStates, and OnAttachComplete fires once its step count reaches zero. Deferred steps
 * wait until the initialization deferred succeeds on a CombatMap transition. An object that is no
 * longer shown is dropped at each stage. Steps are torn down in reverse order, and
 * PreRemovalDeferred combines the deferred steps' PreTearDown promises.
 */
using System;
using System.Collections.Generic;
using GameClient;
using GameClient.Map;
using GameShared.Map;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
    public abstract class InterruptibleMultiStepRenderer : InterruptiblePooledRenderer
    {
        /// <summary>
        /// Progress of one object's attach: its visual object, the priority for its deferred step
        /// actions, and how many step units are still outstanding.
        /// </summary>
        private class DeferredAttachState
        {
            private GameObject visualObject;
            private int priority;
            private int stepsPending;

            public DeferredAttachState(GameObject visualObject, int stepsPending, int priority)
            {
                Reset(visualObject, stepsPending, priority);
            }

            public GameObject VisualObject
            {
                get { return visualObject; }
            }

            public int Priority
            {
                get { return priority; }
            }

            public void Reset(GameObject visualObject, int stepsPending, int priority)
            {
                this.visualObject = visualObject;
                this.stepsPending = stepsPending;
                this.priority = priority;
            }

            /// <summary>
            /// Decrements under a lock on the visual object, because the instant batch and the
            /// deferred step callbacks finish on separate paths. It returns true only for the call
            /// that brings the count to exactly zero, so completion is reported once.
            /// </summary>
            public bool CheckOnStepComplete()
            {
                lock (visualObject)
                {
                    stepsPending--;
                    return stepsPending == 0;
                }
            }
        }

        private IList<IMapObjectRenderStep> setupSteps;
        private bool hasSetupSteps;
        private IList<IInstantMapObjectRenderStep> instantSetupSteps;
        private bool hasInstantSetupSteps;
        /// <summary>
        /// Units per object: one per deferred step, plus one for the whole instant batch. For
        /// example, three deferred steps with some instant steps gives 4; with no instant steps it
        /// gives 3.
        /// </summary>
        private int attachStepCount;
        /// <summary>
        /// A completed deferred means no processing request for that queue is in flight, so a new
        /// one may be enqueued. A pending deferred blocks duplicate requests.
        /// </summary>
        private Deferred processInstantAttachQueueDeferred = new Deferred();
        private Deferred processAttachQueueDeferred = new Deferred();
        /// <summary>
        /// Stays pending until a CombatMap transition, or fails if building the step lists throws.
        /// </summary>
        private Deferred initializeDeferred = new Deferred();
        /// <summary>
        /// Kept so that every later AttachLoadedObject rethrows the same failure.
        /// </summary>
        private Exception initException;
        private IDictionary<IMapObject, DeferredAttachState> pendingAttachStates;
        private Queue<IMapObject> objectsToInstantAttach;
        private Queue<IMapObject> objectsToAttach;

        public InterruptibleMultiStepRenderer(Settings settings, IEqualityComparer<IMapObject> comparer = null)
            :base(settings, comparer)
        {
            this.pendingAttachStates = new Dictionary<IMapObject, DeferredAttachState>(comparer);
            // Both deferreds start completed, so the first attach is able to enqueue a processing
            // request.
            processInstantAttachQueueDeferred.Succeed();
            processAttachQueueDeferred.Succeed();
            this.Log = LogManager.GetLogger<MultiStepLayerRenderer>();
        }

        protected virtual int InitialAttachQueueSize
        {
            get { return 100; }
        }

        private IPromise InitializationPromise
        {
            get { return initializeDeferred.Promise; }
        }

        protected virtual int InstantAttachPriority
        {
            // For example, a FastRenderPriority of 10 gives 9 here and 8 for AttachPriority.
            get { return settings.FastRenderPriority - 1; }
        }

        protected virtual int AttachPriority
        {
            get { return settings.FastRenderPriority - 2; }
        }

        /// <summary>
        /// Removes the handler added in Initialize. It does nothing when no GameModeManager is
        /// current.
        /// </summary>
        public void OnDestroy()
        {
            GameModeManager gameModeManager = GameModeManager.Current;

            if (gameModeManager != null) 
            {
                gameModeManager.GameModeTransitionComplete -= OnGameModeTransition;
            }
        }

        /// <summary>
        /// Step lists are built only once, even across repeated calls. Queues are created only for
        /// step kinds that exist, so every queue access checks hasSetupSteps or
        /// hasInstantSetupSteps first. If setup throws, the error is stored and the init deferred
        /// fails, but base initialization still runs.
        /// </summary>
        public override PooledLayerRenderer Initialize(IActionQueue persistentUpdateQueue, ActionPriorityQueue requestQueue, ActionPriorityQueue removeQueue)
        {
            GameModeManager gameModeManager = GameModeManager.Current;
            gameModeManager.GameModeTransitionComplete += OnGameModeTransition;

            try
            {
                if (instantSetupSteps == null)
                {
                    this.instantSetupSteps = InitInstantSteps();
                }

                if (setupSteps == null)
                {
                    this.setupSteps = InitSteps();
                }

                hasInstantSetupSteps = instantSetupSteps.Count > 0;
                hasSetupSteps = setupSteps.Count > 0;

                if (hasInstantSetupSteps)
                {
                    objectsToInstantAttach = new Queue<IMapObject>(InitialAttachQueueSize);
                }

                if (hasSetupSteps)
                {
                    objectsToAttach = new Queue<IMapObject>(InitialAttachQueueSize);
                }

                attachStepCount = setupSteps.Count + (hasInstantSetupSteps ? 1 : 0);
            }
            catch (Exception e)
            {
                this.initException = e;
                Log.Error("{0}", e);
                this.initializeDeferred.Fail(e);
            }

            return base.Initialize(persistentUpdateQueue, requestQueue, removeQueue);
        }

        /// <summary>
        /// Acts only on a CombatMap transition while initialization is still pending. It releases
        /// any deferred-step backlog that built up meanwhile and then unsubscribes, so later
        /// transitions are ignored.
        /// </summary>
        public void OnGameModeTransition(object sender, GameModeTransitionEventArgs eventArgs)
        {
            if (eventArgs.GameMode == eGameMode.CombatMap && InitializationPromise.IsPending)
            {
                initializeDeferred.Succeed();
                CreateNewAttachRequestIfNecessary();

                GameModeManager gameModeManager = GameModeManager.Current;
                gameModeManager.GameModeTransitionComplete -= OnGameModeTransition;
            }
        }

        protected virtual IList<IMapObjectRenderStep> InitSteps()
        {
            return new List<IMapObjectRenderStep>();
        }

        protected virtual IList<IInstantMapObjectRenderStep> InitInstantSteps()
        {
            return new List<IInstantMapObjectRenderStep>();
        }

        /// <summary>
        /// Records the object's state, queues it, then asks for processing of both queues.
        /// </summary>
        protected override void AttachLoadedObject(IMapObject mapObject, GameObject loadedObject, int priority)
        {
            if (initException != null)
            {
                throw initException;
            }

            EnqueueDeferredSetup(mapObject, loadedObject, priority);
            CreateNewInstantAttachRequestIfNecessary();
            CreateNewAttachRequestIfNecessary();
        }

        /// <summary>
        /// If the object already has a pending state, that state is reset to a fresh count and
        /// priority. This avoids Dictionary.Add throwing on a duplicate key.
        /// </summary>
        private void EnqueueDeferredSetup(IMapObject mapObject, GameObject loadedObject, int priority)
        {
            lock (pendingAttachStates)
            {
                DeferredAttachState state;

                if (!pendingAttachStates.TryGetValue(mapObject, out state))
                {
                    pendingAttachStates.Add(mapObject, new DeferredAttachState(loadedObject, attachStepCount, priority));
                }
                else
                {
                    state.Reset(loadedObject, attachStepCount, priority);
                }
            }

            if (hasSetupSteps)
            {
                objectsToAttach.Enqueue(mapObject);
            }

            if (hasInstantSetupSteps)
            {
                objectsToInstantAttach.Enqueue(mapObject);
            }
        }

        /// <summary>
        /// Allows at most one instant-processing request in flight; a fresh Deferred marks it as
        /// started.
        /// </summary>
        private void CreateNewInstantAttachRequestIfNecessary()
        {
            if (!hasInstantSetupSteps || objectsToInstantAttach.Count == 0)
            {
                return;
            }

            if (processInstantAttachQueueDeferred.Promise.IsCompleted)
            {
                processInstantAttachQueueDeferred = new Deferred();
                RequestQueue.Enqueue(ProcessObjectsToInstantAttach, InstantAttachPriority);
            }
        }

        /// <summary>
        /// Also waits while initialization is pending. Objects pile up in objectsToAttach until
        /// OnGameModeTransition calls this again.
        /// </summary>
        private void CreateNewAttachRequestIfNecessary()
        {
            if (!hasSetupSteps || objectsToAttach.Count == 0)
            {
                return;
            }

            if (InitializationPromise.IsPending)
            {
                return;
            }

            if (processAttachQueueDeferred.Promise.IsCompleted)
            {
                processAttachQueueDeferred = new Deferred();
                RequestQueue.Enqueue(ProcessObjectsToAttach, AttachPriority);
            }
        }

        /// <summary>
        /// When the time budget expires it returns false and leaves the deferred pending, so the
        /// remaining objects stay queued and no second request is enqueued.
        /// </summary>
        private bool ProcessObjectsToInstantAttach(ITimeConstraint timeConstraint)
        {
            // Guards against running when no request is marked as in flight.
            if (processInstantAttachQueueDeferred.Promise.IsCompleted)
            {
                Log.Warn("Warning: no attach request should be in progress - canceling attach request.");
                return true;
            }

            try
            {
                while (objectsToInstantAttach.Count > 0)
                {
                    if (timeConstraint.HasExpired)
                    {
                        return false;
                    }

                    IMapObject mapObject = objectsToInstantAttach.Dequeue();
                    DeferredAttachState attachState;

                    lock (pendingAttachStates)
                    {
                        // An object hidden since it loaded loses its state and is skipped.
                        if (!IsObjectShown(mapObject))
                        {
                            pendingAttachStates.Remove(mapObject);
                            continue;
                        }

                        // This throw is caught below: the deferred fails, OnException reports it,
                        // and true is returned. Objects still queued wait for the next attach to
                        // start a new request.
                        if (!pendingAttachStates.TryGetValue(mapObject, out attachState))
                        {
                            throw new KeyNotFoundException(string.Format("No attachment state found: {0}", mapObject));
                        }
                    }

                    for (int i = 0; i < instantSetupSteps.Count; i++)
                    {
                        IInstantMapObjectRenderStep step = instantSetupSteps[i];
                        step.SetUp(mapObject, attachState.VisualObject);
                    }

                    // All instant steps together count as a single unit against the object's step
                    // count.
                    if (attachState.CheckOnStepComplete())
                    {
                        lock (pendingAttachStates)
                        {
                            pendingAttachStates.Remove(mapObject);
                        }

                        OnAttachComplete(mapObject);
                    }
                }

                processInstantAttachQueueDeferred.Succeed();
                return true;
            }
            catch (Exception e)
            {
                processInstantAttachQueueDeferred.Fail(e);
                OnException(e, null, null);

                return true;
            }
        }

        /// <summary>
        /// Only schedules work: each deferred step becomes a separate action at the object's own
        /// priority, and completion is counted later in DoSetUpStep.
        /// </summary>
        private bool ProcessObjectsToAttach(ITimeConstraint timeConstraint)
        {
            if (processAttachQueueDeferred.Promise.IsCompleted)
            {
                Log.Warn("Warning: no attach request should be in progress - canceling attach request.");
                return true;
            }

            try
            {
                while (objectsToAttach.Count > 0)
                {
                    IMapObject mapObject;
                    DeferredAttachState attachState;

                    if (timeConstraint.HasExpired)
                    {
                        return false;
                    }
                    
                    mapObject = objectsToAttach.Dequeue();

                    lock (pendingAttachStates)
                    {
                        if (!IsObjectShown(mapObject))
                        {
                            pendingAttachStates.Remove(mapObject);
                            continue;
                        }

                        if (!pendingAttachStates.TryGetValue(mapObject, out attachState))
                        {
                            throw new KeyNotFoundException(string.Format("No attachment state found: {0}", mapObject));
                        }
                    }

                    for (int i = 0; i < this.setupSteps.Count; i++)
                    {
                        IMapObjectRenderStep step = setupSteps[i];
                        // mapObject, attachState and step are declared inside the loop bodies, so
                        // each closure captures its own object and step.
                        RequestQueue.Enqueue(() => DoSetUpStep(step, mapObject, attachState.VisualObject), attachState.Priority);
                    }
                }

                processAttachQueueDeferred.Succeed();
                return true;
            }
            catch (Exception e)
            {
                processAttachQueueDeferred.Fail(e);
                OnException(e, null, null);

                return true;
            }
        }

        /// <summary>
        /// Visibility is checked again because time has passed since scheduling. The action returns
        /// true at once even though the step itself finishes later through its promise.
        /// </summary>
        private bool DoSetUpStep(IMapObjectRenderStep step, IMapObject mapObject, GameObject loadedObject)
        {
            if (!IsObjectShown(mapObject))
            {
                lock (pendingAttachStates)
                {
                    pendingAttachStates.Remove(mapObject);
                }

                return true;
            }

            // The step receives a visibility predicate it can poll. Always runs on both success
            // and failure, so a failed step is reported with its object but still counts toward
            // completion.
            step.SetUp(mapObject, loadedObject, () => IsObjectShown(mapObject)).Always(ex =>
            {
                if (ex != null)
                {
                    OnException(ex, mapObject, loadedObject);
                }

                lock (pendingAttachStates)
                {
                    DeferredAttachState attachState;

                    // A missing state means the object was hidden and removed meanwhile, so there
                    // is nothing left to count.
                    if (!pendingAttachStates.TryGetValue(mapObject, out attachState))
                    {
                        return;
                    }

                    if (attachState.CheckOnStepComplete())
                    {
                        pendingAttachStates.Remove(mapObject);
                        OnAttachComplete(mapObject);
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// An object counts as shown while the base class's ShownObjects holds it.
        /// </summary>
        private bool IsObjectShown(IMapObject mapObject)
        {
            return ShownObjects.ContainsKey(mapObject);
        }

        /// <summary>
        /// Undoes setup in reverse: deferred steps from last to first, then instant steps from last
        /// to first.
        /// </summary>
        protected override void CleanUp(IMapObject mapObject, GameObject loadedObject)
        {
            for (int index = setupSteps.Count - 1; index >= 0; index--)
            {
                IMapObjectRenderStep step = setupSteps[index];
                step.TearDownImmediate(mapObject, loadedObject);
            }

            for (int index = instantSetupSteps.Count - 1; index >= 0; index--)
            {
                IInstantMapObjectRenderStep step = instantSetupSteps[index];
                step.TearDown(mapObject, loadedObject);
            }
        }

        /// <summary>
        /// Only deferred steps take part; the returned promise settles through Deferred.WhenAll
        /// over each step's PreTearDown promise.
        /// </summary>
        protected override IPromise PreRemovalDeferred(IMapObject mapObject, GameObject loadedObject)
        {
            List<IPromise> promises = new List<IPromise>();

            for (int index = setupSteps.Count - 1; index >= 0; index--)
            {
                IMapObjectRenderStep step = setupSteps[index];
                promises.Add(step.PreTearDown(mapObject, loadedObject));
            }

            return Deferred.WhenAll(promises);
        }
    }
}
