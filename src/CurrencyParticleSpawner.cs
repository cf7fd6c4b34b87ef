/*
 * Maps each of five currency IDs to a serialized target object and passes particle requests for a
 * currency on to ResourceGainParticlePool, together with that target's ParticleTarget component.
 * Awake publishes the component as the static Instance and fills the map, so FireParticles finds
 * targets only after Awake has run.
 */
using UnityEngine;
using Turbine.Unity;
using GameShared;
using GameClient;


/// <summary>
/// Tells the ResourceGainParticlePool to start spawning with the different details set on this command.
/// </summary>
public class CurrencyParticleSpawner : MonoBehaviour
{

    [SerializeField]
    private GameObject goldTarget;

    [SerializeField]
    private GameObject foodTarget;

    [SerializeField]
    private GameObject woodTarget;

    [SerializeField]
    private GameObject stoneTarget;

    [SerializeField]
    private GameObject ironTarget;

    /// <summary>
    /// Set in Awake; if several spawners exist, the one whose Awake ran last is kept.
    /// </summary>
    public static CurrencyParticleSpawner Instance;

    private System.Collections.Generic.Dictionary<DataID, GameObject> currencyToTarget = new System.Collections.Generic.Dictionary<DataID, GameObject>();

    void Awake()
    {
        Instance = this;
        currencyToTarget.Add(GameShared.ReservedDataID.CurrencyFood, foodTarget);
        currencyToTarget.Add(GameShared.ReservedDataID.CurrencyWood, woodTarget);
        currencyToTarget.Add(GameShared.ReservedDataID.CurrencyStone, stoneTarget);
        currencyToTarget.Add(GameShared.ReservedDataID.CurrencyIron, ironTarget);
        currencyToTarget.Add(GameShared.ReservedDataID.CurrencyGold, goldTarget);
    }

    public void FireParticles(Vector3 targetLocation, long amount, GameObject collectionPrefab, DataID currencyDID)
    {
        GameObject target = null;
        // A currency with no entry in the map is ignored silently, and a mapped target without a
        // ParticleTarget component hands null to the pool.
        if (currencyToTarget.TryGetValue(currencyDID, out target))
        {
            ResourceGainParticlePool.Current.TriggerResourceGain(targetLocation, target.GetComponent<ParticleTarget>(), amount, collectionPrefab, currencyDID);
        }
    }
}
