/*
 * A scene-wide pool, published as Current, that spawns ItemGainBox objects at a given world
 * position. It resets each object's scale to one before Initialize, and drops the gain when the
 * pool yields no object.
 */
using UnityEngine;
using Turbine;


public class ItemGainBoxPool : MonoBehaviour
{
    private GameObjectPool itemBoxPool;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private int poolSize;

    public static ItemGainBoxPool Current { get; private set; }

    private void Awake()
    {
        Current = this;
        this.itemBoxPool = new GameObjectPool(this, true, false, poolSize);
    }

    public void TriggerItemGain(Vector3 startPosition, GameShared.Item item)
    {
        GameObject obj = itemBoxPool.RequestObject(itemPrefab);
        if (null == obj)
        {
            return;
        }
        obj.transform.position = startPosition;
        obj.transform.localScale = Vector3.one;
        ItemGainBox box = obj.GetComponent<ItemGainBox>();
        box.Initialize(item);
    }

    private void OnDestroy()
    {
        ItemGainBoxPool.Current = null;
    }
}
