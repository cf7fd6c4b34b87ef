/*
 * Base class for spawners that place a loaded prefab at the center of an event's bounds. Start
 * begins the subclass's prefab load and then calls SetUp. Each spawn waits on that load before
 * instantiating under the parent, and OnDestroy calls TearDown.
 */
using GameShared.Map;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
  /// <summary>
  /// Base class for object spawners dependent on combat events (e.g. wave spawn or victory balloon update).
  /// </summary>
  public abstract class EventBasedObjectSpawner : MonoBehaviour
  {
    #region Serialization fields  
    [SerializeField, Tooltip("The object to which the spawned objects should be parented.")]
    private GameObject parentObject;

    [SerializeField, Tooltip("The offset at which to spawn this object from the coords at the center of the event.")]
    private Vector3 coordsOffset = Vector3.zero;
    #endregion


    #region Private fields
    private GameObject objectPrefab;
    private IPromise loadingPromise;
    #endregion

    protected virtual void Start()
    {
      // loadingPromise is assigned before SetUp runs, so spawns requested from SetUp already have
      // a promise to wait on.
      loadingPromise = LoadPrefab().Then(prefab => { OnPrefabLoaded(prefab); });
      SetUp();
    }

    protected void OnDestroy()
    {
      TearDown();
    }

    protected virtual IPromise SetUpObjectDeferred(GameObject spawnedObject, IRectBounded objectBounds)
    {
      MapCoord eventCenter = objectBounds.Extents.Center;
      // Map x maps to world x and map y to world z at height 0; for example, center (5, 7) with
      // offset (0, 1, 0) gives (5, 1, 7).
      Vector3 coordCenteredPosition = new Vector3(eventCenter.x, 0.0f, eventCenter.y);
      spawnedObject.transform.position = coordCenteredPosition + coordsOffset;
      return Promise.Success;
    }
    #region Private methods

    private void OnPrefabLoaded(GameObject prefab)
    {
      objectPrefab = prefab;
    }

    protected IPromise SpawnObjectDeferred(IRectBounded objectBounds)
    {
      // Each spawn waits for the prefab load, then chains the subclass's setup promise, so callers
      // resolve only after setup finishes.
      return loadingPromise.ThenWaitFor(() =>
      {
        // worldPositionStays keeps the instance's world placement when it is parented.
        GameObject spawnedObject = Instantiate(objectPrefab, parentObject.transform, worldPositionStays: true);
        return SetUpObjectDeferred(spawnedObject, objectBounds);
      });
    }

    protected abstract IPromise<GameObject> LoadPrefab();
    protected abstract void SetUp();
    protected abstract void TearDown();
    #endregion
  }
}
