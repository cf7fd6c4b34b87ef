/*
 * Unity component that spawns a prefab child at Start and binds the child to itself, exposing the
 * sprite and quality of an item looked up by DID. Setting DID loads the item's static data. That
 * setter picks the item's own sprite when the asset bundle has it, and otherwise the unknown
 * item's sprite.
 */
using GameClient;
using GameShared;
using Turbine.Unity;
using UnityEngine;
using Turbine.Unity.Bindings;

public class ItemGraphicSpawner : NotificationMonoBehaviour
{
    [SerializeField]
    protected GameObject prefab;

    private DataID did;
    public DataID DID
    {
        get { return did; }
        set
        {
            // An invalid DID is stored but not looked up, which leaves the previous static data
            // and sprite in place.
            if (SetProperty(ref did, value) && DataID.Invalid != DID)
            {
                ItemStaticData = StaticDataProvider.Get<ItemTable>().Get(DID);
            }
        }
    }

    private int quality = 0;
    public int Quality
    {
        // Zero means no override, so setting Quality to 0 falls back to the item's own quality.
        get { return (0 == quality) ? ItemStaticData.Quality : quality; }
        set { SetProperty(ref quality, value); }
    }

    private Item itemStaticData;
    public Item ItemStaticData
    {
        get { return itemStaticData; }
        set
        {
            if (SetProperty(ref itemStaticData, value))
            {
                // Falls back so a missing asset shows the unknown item's sprite instead of
                // nothing.
                if (AssetBundleUtils.HasAsset(ItemStaticData.Sprite))
                {
                    SpriteName = ItemStaticData.Sprite;
                }
                else
                {
                    SpriteName = StaticDataProvider.Get<ItemTable>().Get(ReservedDataID.UnknownItem).Sprite;
                }
            }
        }
    }

    private string spriteName;
    public string SpriteName
    {
        get { return spriteName; }
        private set { SetProperty(ref spriteName, value); }
    }

    private void Start()
    {
        // The child is created under this transform, and its bindings read this component's
        // properties through DataContext.
        GameObject child = Instantiate(prefab, transform);
        Bindings bindings = child.GetOrAddComponent<Bindings>();
        bindings.DataContext = this;
    }
}
