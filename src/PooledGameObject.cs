using System;
using GameClient.Map;
using GameShared;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Object = UnityEngine.Object;
/// <summary>
/// Marks an instance owned by a GameObjectPool, recording its prefab, pool slot and in-use state.
/// </summary>
public class PooledGameObject : MonoBehaviour
{
    /// <summary>
    /// The prefab used to create/reset this object.
    /// Created via a call to VfxPool's CreateItem() method.
    /// </summary>
    public GameObject Prefab { get; internal set; }

    /// <summary>
    /// Reference to the parent GameObjectPool object
    /// </summary>
    public GameObjectPool Pool { get; internal set; }

    /// <summary>
    /// The status of whether or not this object is currently in use.
    /// </summary>
    public bool isInUse;
    /// <summary>
    /// The status of whether or not this object is currently in use.
    /// </summary>
    public bool IsInUse
    {
        get { return isInUse; }
        internal set { isInUse = value; }
    }

    /// <summary>
    /// The index this object is in the parent GameObjectPool object.
    /// </summary>
    public int PoolIndex { get; internal set; }
}
