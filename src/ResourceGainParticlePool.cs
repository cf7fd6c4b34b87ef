/*
 * A pool, published as Current, that spawns the collection prefab passed in on each call. It
 * places each object at the start location with unit scale and fills its ParticleToTarget with the
 * currency entry for the given id, the amount and the target before activating it. The prefab must
 * carry a ParticleToTarget component. When the pool yields no object, the gain is skipped.
 */
using UnityEngine;
using Turbine;
using GameClient;

public class ResourceGainParticlePool : MonoBehaviour
{
    private GameObjectPool particlePool;
    [SerializeField]
    private int poolSize;

    public static ResourceGainParticlePool Current { get; private set; }


    private void Awake()
    {
        Current = this;
        particlePool = new GameObjectPool(this, true, false, poolSize);
    }

    public void TriggerResourceGain(Vector3 startLocation, ParticleTarget target, long amount, GameObject collectionPrefab, GameShared.DataID currencyDID)
    {
        GameObject obj = particlePool.RequestObject(collectionPrefab);
        if (null == obj)
        {
            return;
        }

        obj.transform.position = startLocation;
        obj.transform.localScale = Vector3.one;
        ParticleToTarget particle = obj.GetComponent<ParticleToTarget>();
        particle.CurrencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry((long)currencyDID);
        particle.AmountToDeliver = amount;
        particle.target = target;
        particle.gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        ResourceGainParticlePool.Current = null;
    }
}
