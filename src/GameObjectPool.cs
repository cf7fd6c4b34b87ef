using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;
using Turbine.Threading;

/// <summary>
/// Keeps instances of each prefab in one list, with in-use instances at the front and available
/// ones after them.
/// </summary>
public class GameObjectPool : DisposableObject {
    /// <summary>
    /// Settings determining how pooled game objects are created and managed.
    /// </summary>
    private GameObjectPoolOptions Options { get; set; }

    private Dictionary<GameObject, PrefabPoolEntry> prefabPoolEntries = new Dictionary<GameObject, PrefabPoolEntry>(capacity: 10);

    private IProfiler profiler;
    private Turbine.Logging.ILogger Logger;
    private System.Diagnostics.Stopwatch createStopwatch = new System.Diagnostics.Stopwatch();

    private readonly TimeSpan ExpiredObjectLifetime = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Creates a pool of single prefab instances that are all parented to the same object. 
    /// </summary>
    /// <param name="poolingParent">The parent for all pooled objects.</param>
    /// <param name="shouldActivateOnUse">True if pooled prefabs should usually have their SetActive value turned off, only turned on upon request.</param>
    /// <param name="preservedWorldPosition">Whether the pooled object should retain its world position when parented in the pool container (instead of retaining local).</param>
    /// <param name="maxPoolSize">The maxiumum size allowed for any one prefab in the pool.</param>
    /// <param name="allowCreateOnRequest">True if the pool should automatically create additional instances when requested if there aren't any instances available; otherwise false.</param>
    public GameObjectPool(GameObject poolingParent, bool shouldActiveOnUse = false, bool preservedWorldPosition = true, int maxPoolSize = int.MaxValue, bool allowCreateOnRequest = false)
        : this(new GameObjectPoolOptions(poolingParent, shouldActiveOnUse, preservedWorldPosition, maxPoolSize, allowCreateOnRequest)) { }

    /// <summary>
    /// Creates a pool of single prefab instances that are all parented to the same object. 
    /// </summary>
    /// <param name="poolingParent">The parent for all pooled objects.</param>
    /// <param name="shouldActivateOnUse">True if pooled prefabs should usually have their SetActive value turned off, only turned on upon request.</param>
    /// <param name="preservedWorldPosition">Whether the pooled object should retain its world position when parented in the pool container (instead of retaining local).</param>
    /// <param name="maxPoolSize">The maxiumum size allowed for any one prefab in the pool.</param>
    /// <param name="allowCreateOnRequest">True if the pool should automatically create additional instances when requested if there aren't any instances available; otherwise false.</param>
    public GameObjectPool(Component poolingParent, bool shouldActiveOnUse = false, bool preservedWorldPosition = true, int maxPoolSize = int.MaxValue, bool allowCreateOnRequest = false)
        : this(new GameObjectPoolOptions(poolingParent, shouldActiveOnUse, preservedWorldPosition, maxPoolSize, allowCreateOnRequest)) { }

    /// <summary>
    /// Creates a new prefab pool with the specified options.
    /// </summary>
    /// <param name="options">Options specified how the pool should operate (where to parent objects, growth rates, etc.)</param>
    public GameObjectPool(GameObjectPoolOptions options) : base() {
        Guard.Argument.IsNotNull(options, "options");
        Guard.Argument.IsNotNull(options.PoolingParent, "options", "Pooling parent must be specified for game object pool.");
        // A growth factor outside 1 to 5 throws ArgumentException when the pool is built.
        Guard.Argument.IsTrue(options.GrowthFactor >= 1 && options.GrowthFactor <= 5, "options", "Growth factor must be between 1 and 5.");

        profiler = ServiceProvider.Current.GetService<IProfiler>();
        Options = options;
        Logger = LogManager.Current.GetLogger<GameObjectPool>();

        // Create initial objects
        if (Options.InitialPoolEntries != null) {
            foreach (GameObject poolEntry in Options.InitialPoolEntries) {
                // Each initial prefab only gets a growth target of MinPoolSize here, and its
                // instances are created later by Update.
                var prefabPoolEntry = new PrefabPoolEntry(Options.MinPoolSize);
                prefabPoolEntries.Add(poolEntry, prefabPoolEntry);
            }
        }

        if (Options.UpdateQueue != null) {
            Options.UpdateQueue.Enqueue((timeConstraint) => {
                // Returning true takes the action off the queue, so a disposed pool stops being
                // updated.
                if (IsDisposed) {
                    return true;
                }
                Update(timeConstraint);
                return false;
            });
        }
    }

    /// <summary>
    /// Activates the provided instance, intended for use as an option for when instances are requested, returned, or removed.
    /// </summary>
    /// <param name="template">The prefab associated with the instance.</param>
    /// <param name="instance">The object instance.</param>
    public static void Activate(GameObject template, GameObject instance) {
        instance.SetActive(true);
    }

    /// <summary>
    /// Deactivates the provided instance, intended for use as an option for when instances are requested, returned, or removed.
    /// </summary>
    /// <param name="template">The prefab associated with the instance.</param>
    /// <param name="instance">The object instance.</param>
    public static void Deactivate(GameObject template, GameObject instance) {
        instance.SetActive(false);
    }

    /// <summary>
    /// Performs operations that should occur every frame - growing and initiating/destroying objects if necessary to meet targets.
    /// </summary>
    public void Update(ITimeConstraint timeConstraint) {
        foreach (var entryKVP in prefabPoolEntries) {
            GameObject prefab = entryKVP.Key;
            PrefabPoolEntry prefabPoolEntry = entryKVP.Value;

            // Add more instances if necessary to meet growth target
            int numToAdd = Math.Min(Options.MaxPoolSize, prefabPoolEntry.DesiredCount - prefabPoolEntry.Count);
            if (numToAdd > 0) {
                CreateInstances(prefabPoolEntry, prefab, numToAdd, timeConstraint);
            }

            // The time limit is checked only between prefabs, so one prefab's creation may run
            // past it before this check stops the loop.
            if (timeConstraint.HasExpired) {
                return;
            }
        }
    }

    /// <summary>
    /// Creates a specified number of instances of a specified prefab, immediately. 
    /// </summary>
    /// <param name="prefab">The prefab for which to create instances.</param>
    /// <param name="count">The number of instances of that prefab to create.</param>
    protected int CreateObjects(GameObject prefab, int count) {
        return CreateObjects(prefab, count, TimeConstraint.Unlimited);
    }

    /// <summary>
    /// Creates a specified number of instances of a specified prefab, within the specified time constraint. 
    /// </summary>
    /// <param name="prefab">The prefab for which to create instances.</param>
    /// <param name="count">The number of instances of that prefab to create.</param>
    protected int CreateObjects(GameObject prefab, int count, ITimeConstraint timeConstraint) {
        Guard.Argument.IsNotNull(prefab, "prefab");
        Guard.Argument.IsGreaterThanZero(count, "count");


        PrefabPoolEntry prefabPoolEntry;
        if (!prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry)) {
            prefabPoolEntry = new PrefabPoolEntry(Options.MinPoolSize);
            prefabPoolEntries.Add(prefab, prefabPoolEntry);
        }

        return CreateInstances(prefabPoolEntry, prefab, count, timeConstraint);
    }

    private int CreateInstances(PrefabPoolEntry prefabPoolEntry, GameObject prefab, int count, ITimeConstraint timeConstraint) {
        // Once the pool is full, numToCreate can be zero or negative, and then nothing is created.
        var numToCreate = Math.Min(count, Options.MaxPoolSize - prefabPoolEntry.Count);
        return prefabPoolEntry.AddInstances(numToCreate, timeConstraint, () => CreateInstance(prefab), profiler);
    }

    private GameObject CreateInstance(GameObject prefab) {
        createStopwatch.Reset();
        createStopwatch.Start();

        // Instances are parented to the pool as they are made; the worldPositionStays flag follows
        // PreserveWorldPosition.
        GameObject newObject = GameObject.Instantiate(prefab, Options.PoolingParent.transform, Options.PreserveWorldPosition);
        var pooledObject = newObject.GetComponent<PooledGameObject>();
        if (null == pooledObject) {
            pooledObject = newObject.AddComponent<PooledGameObject>();
        }

        // A new instance starts unused with index -1, as available instances have no index.
        pooledObject.Prefab = prefab;
        pooledObject.Pool = this;
        pooledObject.IsInUse = false;
        pooledObject.PoolIndex = -1;

        if (Options.ObjectCreated != null) {
            Options.ObjectCreated(prefab, newObject);
        }

        return newObject;
    }

    /// <summary>
    /// Destroys all instances of a specified prefab.  Should only be used for unloading, and only applies
    /// to instances being managed by this pool.
    /// </summary>
    /// <param name="prefab">The prefab for which to destroy instances.</param>
    public void DestroyObjects(GameObject prefab)
    {
        DestroyObjects(prefab, TimeConstraint.Unlimited);
    }

    /// <summary>
    /// Destroys all instances of a specified prefab within a time constraint.  Should only be used for unloading, 
    /// and only applies to instances being managed by this pool.
    /// </summary>
    /// <param name="prefab">The prefab for which to destroy instances.</param>
    /// <param name="timeConstraint">Limits the amount of time spent executing this function.  If time runs out, returns false.</param>
    /// <returns>True if all instances were destroyed within the constraint; otherwise false.</returns>
    public bool DestroyObjects(GameObject prefab, ITimeConstraint timeConstraint)
    {
        Guard.Argument.IsNotNull(prefab, "prefab");

        PrefabPoolEntry prefabPoolEntry;
        if (!prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry)) {
            Logger.Warn("Trying to destroy instances of an object not in this pool: {0}", prefab.name);
            return true;
        }

        // The callback runs before Destroy, so listeners can still reach the live instance.
        Action<GameObject> destructor = (instance) => {
            DestroyInstance(prefab, instance);
        };

        bool success = prefabPoolEntry.DestroyInstances(timeConstraint, destructor);

        // The entry stays registered after a partial run, so a later call can continue destroying
        // what remains.
        if (success) {
            prefabPoolEntries.Remove(prefab);
        }

        return success;
    }

    private void DestroyInstance(GameObject prefab, GameObject instance)
    {
        if (Options.ObjectDestroyed != null)
        {
            Options.ObjectDestroyed(prefab, instance);
        }

        GameObject.Destroy(instance);
    }

    /// <summary>
    /// Requests an instance of a prefab. This will return an instance of that prefab, if one exists in the pool.
    /// </summary>
    /// <param name="prefab">A reference to the prefab of which to request an instance.</param>
    /// <returns>An instance of the prefab if one is available and in the pool; otherwise null.</returns>
    public GameObject RequestObject(GameObject prefab) {
        PrefabPoolEntry prefabPoolEntry;
        GameObject instance;
        // The lookup fails either when the prefab is not known to the pool or when every instance
        // of it is in use.
        if (!prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry) || (instance = prefabPoolEntry.GetInstance(Options.GrowthFactor)) == null) {

            // A prefab not seen before gets a new entry and one instance here when
            // create-on-request is on.
            if (!Options.AllowCreateOnRequest || CreateObjects(prefab, 1) == 0) {
                // A null return after this warning is normal behaviour, and callers must check for
                // it.
                Logger.Warn("There are no available instances of {0} in the pool ({1} in use)", prefab.name, GetInUseCount(prefab));
                return null;
            }


            // New one created - should be found now.
            prefabPoolEntry = prefabPoolEntries[prefab];
            // This cannot return null, because CreateObjects reported creating at least one
            // instance.
            instance = prefabPoolEntry.GetInstance(Options.GrowthFactor);
        }

        if (Options.ObjectRequested != null) {
            Options.ObjectRequested(prefab, instance);
        }

        return instance;
    }

    /// <summary>
    /// Returns a reference to the prefab that corresponds to the provided in-use instance.
    /// </summary>
    /// <param name="instance">An instance of a game object.</param>
    public GameObject GetPrefabForObject(GameObject instance) {
        var pooledGameObject = instance.GetComponent<PooledGameObject>();
        Guard.Argument.IsNotNull(pooledGameObject, "instance", "Cannot return to pool: GameObject is missing a PooledGameObject component.");

        GameObject prefab = pooledGameObject.Prefab;
        Guard.Argument.IsNotNull(prefab, "instance", "Cannot return instance; the instance's prefab reference is null.");

        return prefab;
    }

    /// <summary>
    /// Returns an instance to the pool and marks it as no longer in use.
    /// </summary>
    /// <param name="instance">The instance to return.</param>
    public void ReturnObject(GameObject instance) {
        var pooledGameObject = instance.GetComponent<PooledGameObject>();
        Guard.Argument.IsNotNull(pooledGameObject, "instance", "Cannot return to pool: GameObject is missing a PooledGameObject component.");

        GameObject prefab = pooledGameObject.Prefab;
        Guard.Argument.IsNotNull(prefab, "instance", "Cannot return instance; the instance's prefab reference is null.");

        PrefabPoolEntry prefabPoolEntry;
        if (!prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry)) {
            Logger.Warn("Cannot return instance. There are no in-use objects tracked for the intance's prefab reference.");
            return;
        }

        // The pool index must be valid before the returned callback runs, because ReturnInstance
        // checks it and throws on an invalid index.
        prefabPoolEntry.ReturnInstance(instance, pooledGameObject);

        if (Options.ObjectReturned != null) {
            Options.ObjectReturned(prefab, instance);
        }
    }

    public IEnumerable<GameObject> GetExpiredList() {
        return prefabPoolEntries
            .Select((entry) => new { prefab = entry.Key, poolEntry = entry.Value })
            .Where((a) => GetInUseCount(a.prefab) <= 0 && (DateTime.Now - a.poolEntry.IdleStartTime) > ExpiredObjectLifetime)
            .Select((a) => a.prefab);
    }

    /// <summary>
    /// Returns the number of available instances for the given prefab.
    /// </summary>
    /// <param name="prefab">The prefab for which to request the available object count.</param>
    /// <returns>The number of available instances of that prefab in the pool.</returns>
    public int GetAvailableCount(GameObject prefab) {
        PrefabPoolEntry prefabPoolEntry;
        return prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry) ? prefabPoolEntry.AvailableCount : 0;
    }

    /// <summary>
    /// Returns the number of in-use instances for the given prefab.
    /// </summary>
    /// <param name="prefab">The prefab for which to request the in-use object count.</param>
    /// <returns>The number of in-use instances of that prefab in the pool.</returns>
    public int GetInUseCount(GameObject prefab) {
        PrefabPoolEntry prefabPoolEntry;
        return prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry) ? prefabPoolEntry.InUseCount : 0;
    }

    /// <summary>
    /// Returns the total count in the pool of the given prefab, whether in-use or available.
    /// </summary>
    /// <param name="prefab">The prefab for which to request the total object count.</param>
    /// <returns>The number of instances of the prefab in the pool.</returns>
    public int GetTotalCount(GameObject prefab) {
        PrefabPoolEntry prefabPoolEntry;
        return prefabPoolEntries.TryGetValue(prefab, out prefabPoolEntry) ? prefabPoolEntry.Count : 0;
    }

    private class PrefabPoolEntry {
        public PrefabPoolEntry(int minPoolSize) {
            DesiredCount = minPoolSize;
        }

        private IList<GameObject> instances = new List<GameObject>(capacity: 5);

        public int Count { get { return instances.Count; } }

        public int DesiredCount { get; private set; }

        public int InUseCount { get; private set; }

        public int AvailableCount { get { return instances.Count - InUseCount; } }

        public DateTime IdleStartTime { get; private set; }

        private void UpdateIdleStartTime() {
            IdleStartTime = DateTime.Now;
        }

        public int AddInstances(int count, ITimeConstraint timeConstraint, Func<GameObject> factory, IProfiler profiler) {
            int numCreated = 0;
            // A count of zero or less creates nothing but still resets the idle time.
            while (count-- > 0 && !timeConstraint.HasExpired) {
                instances.Add(factory());
                numCreated++;
            }
            UpdateIdleStartTime();
            return numCreated;
        }

        public bool DestroyInstances(ITimeConstraint timeConstraint, Action<GameObject> destructor) {
            // Walking from the end down means each RemoveAt takes nothing but the last element, so
            // no items shift.
            for (int i = instances.Count - 1; i >= 0; i--) {
                if (timeConstraint.HasExpired) {
                    return false;
                }
                destructor(instances[i]);
                instances.RemoveAt(i);
                InUseCount = Math.Min(InUseCount, instances.Count);
                DesiredCount = Math.Min(DesiredCount, instances.Count);
            }

            instances.Clear();
            return true;
        }

        public GameObject GetInstance(float growthFactor) {
            // If all instances are in use, return null
            if (InUseCount == instances.Count) {
                return null;
            }

            // Get actual pool index
            int poolIndex = InUseCount;

            // Get the next available instance
            GameObject instance = instances[poolIndex];
            InUseCount++;

            // Start growth target if the object is in use
            if (InUseCount == DesiredCount) {
                // Taking the last desired instance raises the target by one, so Update keeps one
                // spare instance ready ahead of demand.
                DesiredCount = InUseCount + 1;
            }

            // Return the instance, marking it as in use and storing its index
            var pooledObject = instance.GetComponent<PooledGameObject>();
            Guard.State.IsNotNull(pooledObject, "Could not get PooledGameObject component for instance.");
            pooledObject.IsInUse = true;
            pooledObject.PoolIndex = poolIndex;

            return instance;
        }

        public void ReturnInstance(GameObject instance, PooledGameObject pooledGameObject) {
            int index = pooledGameObject.PoolIndex;
            Guard.State.IsTrue(index >= 0, "Failed to locate instance in instances array.");
            // An index at or past InUseCount means the instance is already free, as with a double
            // return.
            Guard.State.IsTrue(index < InUseCount, "Instance to return is not in use.");

            InUseCount--;
            bool swapNeeded = index != InUseCount;
            if (swapNeeded) {
                // Swap the instance we're returning with the one at the start of the in-use list
                instances[index] = instances[InUseCount];
                instances[InUseCount] = instance;

                // Update the pool index for the swapped object
                var swappedObject = instances[index].GetComponent<PooledGameObject>();
                // The instance that moved needs its stored index changed, or returning it later
                // would affect the wrong slot.
                swappedObject.PoolIndex = index;
            }

            if (InUseCount == 0) {
                // The idle clock starts only when the last instance comes back, which is what
                // GetExpiredList measures from.
                UpdateIdleStartTime();
            }

            // Mark the instance as no longer in use, with no pool index
            pooledGameObject.IsInUse = false;
            pooledGameObject.PoolIndex = -1;
        }

        public override string ToString() {
            return string.Format("{0} / {1} ({2})", InUseCount, Count, DesiredCount);
        }
    }
}

public class GameObjectPoolOptions {
    /// <summary>
    /// Creates an empty set of pool options.
    /// </summary>
    public GameObjectPoolOptions() {
    }

    /// <summary>
    /// Creates a set of pool options where prefab instances are parented to the given component, but inactive until requested.  Instances maintain their local offset from their parents when parented.
    /// </summary>
    /// <param name="poolingParent">The parent that all pooled prefab instances should have.</param>
    /// <param name="shouldActiveOnUse">True if objects should be inactive when added to the pool, and automatically activated when requested.</param>
    /// <param name="preservedWorldPosition">Whether the pooled object retains its world position while parented to the pool parent (false means it retains local position).</param>
    /// <param name="maxPoolSize">The maximum allowed pool size for any one prefab.</param>
    /// <param name="allowCreateOnRequest">Whether the pool should request new instances be created automatically if there are no more available.</param>
    public GameObjectPoolOptions(Component poolingParent, bool shouldActiveOnUse = false, bool preservedWorldPosition = true, int maxPoolSize = Int32.MaxValue, bool allowCreateOnRequest = false)
        : this(poolingParent != null ? poolingParent.gameObject : null, shouldActiveOnUse, preservedWorldPosition, maxPoolSize, allowCreateOnRequest) { }

    /// <summary>
    /// Creates a set of pool options where prefab instances are parented to the given game object, but inactive until requested.  Instances maintain their local offset from their parents when parented.
    /// </summary>
    /// <param name="poolingParent">The parent that all pooled prefab instances should have.</param>
    /// <param name="shouldActiveOnUse">True if objects should be inactive when added to the pool, and automatically activated when requested.</param>
    /// <param name="preservedWorldPosition">Whether the pooled object retains its world position while parented to the pool parent (false means it retains local position).</param>
    /// <param name="maxPoolSize">The maximum allowed pool size for any one prefab.</param>
    /// <param name="allowCreateOnRequest">Whether the pool should request new instances be created automatically if there are no more available.</param>
    public GameObjectPoolOptions(GameObject poolingParent, bool shouldActiveOnUse = false, bool preservedWorldPosition = true, int maxPoolSize = Int32.MaxValue, bool allowCreateOnRequest = false) {
        PoolingParent = poolingParent;

        if (shouldActiveOnUse) {
            // Instances stay inactive while available and are active only while a caller holds
            // them.
            ObjectCreated = GameObjectPool.Deactivate;
            ObjectRequested = GameObjectPool.Activate;
            ObjectReturned = GameObjectPool.Deactivate;
        }

        PreserveWorldPosition = preservedWorldPosition;
        MaxPoolSize = maxPoolSize;
        AllowCreateOnRequest = allowCreateOnRequest;
    }

    /// <summary>
    /// Game object that prefab instances should parent to when pooled.  Leave null parent them to this object.
    /// </summary>
    public GameObject PoolingParent { get; set; }

    /// <summary>
    /// The prefabs for which to create some initial instances.
    /// </summary>
    public IList<GameObject> InitialPoolEntries { get; set; }

    /// <summary>
    /// The minimum number of instances of any prefab pooled by the prefab pool.
    /// </summary>
    public int MinPoolSize { get; set; }

    private float growthFactor = 1.5f;
    /// <summary>
    /// The rate at which the pool grows and shrinks as objects are request or returned to the pool.
    /// </summary>
    public float GrowthFactor { get { return growthFactor; } set { growthFactor = value; } }

    private int maxPoolSize = int.MaxValue;
    /// <summary>
    /// The maximum number of any one prefab that the pool will allow.
    /// </summary>
    public int MaxPoolSize { get { return maxPoolSize; } set { maxPoolSize = value; } }

    /// <summary>
    /// Whether instances should automatically be created when requested if none are available.
    /// </summary>
    public bool AllowCreateOnRequest { get; set; }

    /// <summary>
    /// Whether pooled instances should retain their world position when parented to the pool parent (false means it retains local position).
    /// </summary>
    public bool PreserveWorldPosition { get; set; }

    /// <summary>
    /// Callback to be invoked when a prefab instance has been created.
    /// </summary>
    public Action<GameObject, GameObject> ObjectCreated { get; set; }

    /// <summary>
    /// Callback to be invoked when a prefab instance has been destroyed.
    /// </summary>
    public Action<GameObject, GameObject> ObjectDestroyed { get; set; }

    /// <summary>
    /// Callback to be invoked when a prefab instance has been requested.
    /// </summary>
    public Action<GameObject, GameObject> ObjectRequested { get; set; }

    /// <summary>
    /// Callback to be invoked when a prefab instance has been retired (i.e. reutrned).
    /// </summary>
    public Action<GameObject, GameObject> ObjectReturned { get; set; }

    /// <summary>
    /// Action queue for periodically updating the pool, such as decreasing the amount to reach target based on growth factor.
    /// </summary>
    public IActionQueue UpdateQueue { get; set; }

    /// <summary>
    /// A set of options that activates objects when they are requested and deactivates them when they are created or returned.
    /// </summary>
    /// <returns>New options that will active/deactivate pool objects when they are used.</returns>
    public static GameObjectPoolOptions WithActivation() {
        // No pooling parent is set here, so the caller must set one before building a pool or the
        // constructor throws.
        return new GameObjectPoolOptions() {
            ObjectCreated = GameObjectPool.Deactivate,
            ObjectRequested = GameObjectPool.Activate,
            ObjectReturned = GameObjectPool.Deactivate
        };
    }
}
