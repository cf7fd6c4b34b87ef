/*
 * Spawns a PowerChangeBox at the world position given by each PowerModel.PowerModified event. It
 * subscribes in Start and unsubscribes on destroy. Boxes start at zero scale before Initialize.
 * When the pool yields no object, the change is not shown.
 */
using UnityEngine;
using Turbine;

public class PowerChangeBoxPool : MonoBehaviour
{
    private GameObjectPool powerBoxPool;
    [SerializeField]
    private GameObject powerPrefab;
    [SerializeField]
    private int poolSize;

    public static PowerChangeBoxPool Current { get; private set; }

    private void Awake()
    {
        Current = this;
        this.powerBoxPool = new GameObjectPool(this, false, false, poolSize);
    }

    private void Start()
    {
        ServiceProvider.Current.GetRequiredService<PowerModel>().PowerModified += OnPowerModified;
    }

    public void OnPowerModified(float change, Vector3 position)
    {
        GameObject obj = powerBoxPool.RequestObject(powerPrefab);
        if (null == obj)
        {
            return;
        }
        obj.transform.position = position;
        obj.transform.localScale = Vector3.zero;
        PowerChangeBox box = obj.GetComponent<PowerChangeBox>();
        box.Initialize(change);
    }

    private void OnDestroy()
    {
        // With no service provider, this returns before both the unsubscribe and the reset of
        // Current.
        if (ServiceProvider.Current == null)
        {
            return;
        }
        ServiceProvider.Current.GetRequiredService<PowerModel>().PowerModified -= OnPowerModified;
        PowerChangeBoxPool.Current = null;
    }
}
